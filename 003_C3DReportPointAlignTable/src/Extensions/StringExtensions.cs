/*
 * String helpers for lenient number parsing, case-insensitive wildcard matching, Civil 3D name
 * validation, whitespace removal in query text, unique name generation and spacing of run-together
 * capitalized words. All methods are static and stateless. The public ones are extension methods
 * and rely on private helpers to build the regex, append characters and detect a trailing counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace C3DReportPointAlignTable.Extensions
{
  public static class StringExtensions
  {
    #region Numbers
    public static double ToDouble(this string val)
    {
      // Parsing uses the current culture, and any text that fails to parse, including null, yields
      // 0, so a real zero cannot be told apart from bad input.
      double result = 0;
      Double.TryParse(val, out result);
      return result;
    }
    #endregion

    #region standard functions
    public static bool IsMatchWithWildCardCaseInsensitive(this string shpFileFormat, string shpFileName)
    {
      // A null pattern never matches, but shpFileName must not be null, because ToLower is called
      // on it before any check.
      if (shpFileFormat == null)
        return false;

      if (shpFileFormat.ToLower() == shpFileName.ToLower())
        return true;

      string RegexFormat = WildcardToRegex(shpFileFormat);
      return Regex.IsMatch(shpFileName, RegexFormat, RegexOptions.IgnoreCase);
    }
    private static String WildcardToRegex(string pattern)
    {
      // Escapes regex symbols, then turns the escaped * into .* and ? into ., anchoring both ends;
      // for example "*.shp" becomes "^.*\.shp$".
      return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
    }
    public static bool HasBadCivil3DNameCharacters(this string val)
    {
      // Null or empty names count as bad, so callers reject them with the same check.
      if (string.IsNullOrEmpty(val))
        return true;


      if (val.Contains("/") || val.Contains(@"\") || val.Contains("\"") || val.Contains(";") || val.Contains("=") || val.Contains(",") || val.Contains("*") || val.Contains("?") || val.Contains("'"))
        return true;
      return false;
    }

    public static char GetNextNonWhiteChar(this string val,int startLocation,ref int currentLocation)
    {
      for(int i=startLocation; i<val.Length ; i++)
      {
        if(!Char.IsWhiteSpace(val[i]))
        {
          currentLocation =i;
          return val[i];
        }
      }
      // If only whitespace remains, currentLocation becomes -1 and a space is returned; callers
      // must test the index, since the space alone looks like a real result.
      currentLocation = -1;
      return ' ';
    }
    public static string RemoveWhiteSpaceQuery(this string val )
    {
      string newVal = "";
      // True while inside a single-quoted span, where whitespace is kept.
      bool lookAtEverything = false;
      for (int i=0 ; i<val.Length;i++)
      {
        if(!lookAtEverything && !Char.IsWhiteSpace(val[i]))
          AddCharacter(val[i],ref newVal );
        else if( lookAtEverything)
          AddCharacter(val[i],ref newVal );

        // The toggle runs after the quote has been appended, so quotes are kept; for example "a =
        // 'b c'" becomes "a='b c'".
        if(val[i]=='\'')
          lookAtEverything = !lookAtEverything;
      }

      return newVal;
    }

    private static void AddCharacter(char charToAdd ,ref string newVal)
    {
      newVal += charToAdd;
    }

    /// <summary>
    /// The name is returned unchanged if it is free. Otherwise any trailing " (n)" is stripped and
    /// counters from 1 up are tried; "Pt (3)" with "Pt (3)" and "Pt (1)" taken gives "Pt (2)".
    /// </summary>
    public static string CheckNameAndIncrement(this string newNameBase, List<string> existingNames)
    {
      int counter = 1;
      string newName = newNameBase;

      if(HasIncrementAtEnd(newNameBase ,  out string newNameBase1) )
        newNameBase = newNameBase1;

      while(existingNames.Contains(newName))
      {
        newName = newNameBase + " (" + counter.ToString() + ")";
        counter++;
      }
      return newName;
    }

    /// <summary>
    /// Checks whether the string ends in "(digits)" and, if so, returns the text before the opening
    /// bracket, trimmed. The scan runs backwards from just before ")" and fails at the first
    /// non-digit; an empty pair such as "Name ()" also counts.
    /// </summary>
    private static bool HasIncrementAtEnd(string testStr , out string removedEnd)
    {
        removedEnd = testStr;
      if (!testStr.EndsWith(")"))
        return false;

      for(int i=testStr.Count()-2; i>=0 ; i--)
      {
        if (testStr[i] == '(')
        {
          removedEnd = testStr.Substring(0, i).TrimEnd();
          return true;
        }

        if (!Char.IsNumber(testStr[i]))
        {
          return false;
        }
      }
      // Reached when no opening bracket is found, as in "123)".
      removedEnd = testStr;
      return false;
    }

    /// <summary>
    /// Inserts a space before an uppercase letter not preceded by whitespace when the previous
    /// character is not uppercase, or the next is neither uppercase nor whitespace. "XMLFile"
    /// becomes "XML File" and "PointName" becomes "Point Name". At the last character, the
    /// next-character test copies the previous one, so "ABC" stays as it is.
    /// </summary>
    public static string AddSpaces(this string text)
    {
      if(string.IsNullOrWhiteSpace(text))
        return "";

      StringBuilder formatted =new StringBuilder(text.Length*2);
      formatted.Append(text[0]);
      for(int i=1 ; i< text.Length ; i++)
      {
        bool isCurrCharUpper = Char.IsUpper(text[i]);
        bool isPrevCharUpper = Char.IsUpper(text[i-1]);
        bool isNextCharUpper = text.Length > i + 1 ? Char.IsUpper(text[i + 1]) || Char.IsWhiteSpace(text[i+1]) : isPrevCharUpper;
        bool isPrevCharWhitespace = Char.IsWhiteSpace(text[i - 1]);

        if (isCurrCharUpper && !isPrevCharWhitespace)
        {
          if (!isNextCharUpper || !isPrevCharUpper)
            formatted.Append(' ');
        }
        formatted.Append(text[i]);
      }
      return formatted.ToString();
    }

    #endregion
  }
}
