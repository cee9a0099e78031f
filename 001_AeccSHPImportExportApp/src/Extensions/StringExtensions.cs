/*
 * String helpers for the import and export code. They cover lenient number parsing, wildcard
 * file-name matching, "{Name}" attribute substitution, lookup of counter tokens from resources,
 * Civil 3D name checks, unique names with numeric suffixes, and path helpers. Both
 * CheckNameAndIncrement overloads call HasIncrementAtEnd first, which strips an existing "N" or "
 * (N)" suffix before a new one is added.
 */
using AeccSHPImportExportApp.Settings;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.PlottingServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AeccSHPImportExportApp.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns 0 for null or unparseable text, so a failure looks the same as a real 0. Parsing
        /// uses the current culture.
        /// </summary>
        public static double ToDouble(this string val)
        {
            double returnVal = 0;
            double.TryParse(val, out returnVal);
            return returnVal;
        }
        
        public static int ToInt(this string val)
        {
            int returnVal = 0;
            int.TryParse(val, out returnVal);
            return returnVal;
        }

        /// <summary>
        /// Returns false if either string is null. A case-insensitive exact match wins first;
        /// otherwise the format is matched as a pattern built by FindFilesPatternToRegex.Convert.
        /// </summary>
        public static bool IsMatchWithWildcardCaseInsensitive(this string shpFileFormat, string shpFileName)
        {
            if (shpFileFormat == null || shpFileName == null)
            {
                return false;
            }
            if (shpFileFormat.ToLower() == shpFileName.ToLower())
            {
                return true;
            }
            return FindFilesPatternToRegex.Convert(shpFileFormat).IsMatch(shpFileName);
        }

        static string WildcardToRegex(string pattern)
        {
            return pattern.Replace("*", ".*")
                          .Replace("?", ".");
        }

        /// <summary>
        /// The attributes to replace are chosen against the original text, before any replacement.
        /// Each "{Name}" becomes the value's ToString(), or an empty string for null. For
        /// "{PN}-{DESC}" with PN = 12 and DESC null, the result is "12-".
        /// </summary>
        public static string ReplaceAttributes(this string val, List<SHPAttribute> atts)
        {
            foreach (SHPAttribute att in atts.Where(f =>
            {
                return ((f.AttributeName != null) && (val.Contains("{" + f.AttributeName + "}")));
            }).ToList())
            {
                string attValStr = "";
                if (att.AttributeValue != null)
                {
                    attValStr = att.AttributeValue.ToString();
                }
                val = val.Replace("{" + att.AttributeName + "}", attValStr);
            }
            return val;
        }
        /// <summary>
        /// "{PN}" with PN = 105 gives 105. A result that is empty or not an integer, such as "A12",
        /// gives -1.
        /// </summary>
        public static int GetPointNumberFromAttributes(this string val, List<SHPAttribute> atts)
        {
            val = val.ReplaceAttributes(atts);

            if (string.IsNullOrEmpty(val))
            {
                return -1;
            }
            int returnVal = -1;
            if (int.TryParse(val, out returnVal))
            {
                return returnVal;
            }
            return -1;
        }
        /// <summary>
        /// Checks the resource tokens in a fixed order, CP, CU, CL, CT and then the general ones,
        /// and returns the first one the text contains. If none is found, it returns Next_Counter.
        /// The order matters when one token contains another.
        /// </summary>
        public static string GetNextCounterString(this string val)
        {
            string returnVal = Properties.Resources.Next_Counter;
            string compareVal = "";
            compareVal = Properties.Resources.Next_CounterCP;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.Next_CounterCU;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.Next_CounterCL;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.Next_CounterCT;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.Next_Counter;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.Next_Counter;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            compareVal = Properties.Resources.NextCounter;
            if (val.Contains(compareVal))
            {
                returnVal = compareVal;
                return returnVal;
            }
            return returnVal;
        }
        /// <summary>
        /// Null or empty returns true without logging. A name containing / \ " ; = , * ? or ' is
        /// logged as an error and also returns true.
        /// </summary>
        public static bool HasBadCivil3DNameCharacters(this string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return true;
            }
            if (val.Contains("/") ||
                        val.Contains("\\") ||
                        val.Contains("\"") ||
                        val.Contains(";") ||
                        val.Contains("=") ||
                        val.Contains(",") ||
                        val.Contains("*") ||
                        val.Contains("?") ||
                        val.Contains("'"))
            {
                Logger.AddErrorMessage("Bad Civil 3D Name", val, "");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scans from startLocation and stores the index of the first non-white character in
        /// currentLocation. For "  ab" from 0, it returns 'a' and sets 2. If none is found,
        /// including a start past the end, it returns ' ' and sets -1.
        /// </summary>
        public static char GetNextNonWhiteChar(this string val, int startLocation, ref int currentLocation)
        {
            for (int i = startLocation; i < val.Length; i++)
            {
                if (!char.IsWhiteSpace(val[i]))
                {
                    currentLocation = i;
                    return val[i];
                }
            }
            currentLocation = -1;
            return ' ';
        }

        private static void AddCharacter(char charToAdd, ref string newVal)
        {
            newVal += charToAdd;
        }
        /// <summary>
        /// A null list returns the input. A name not in the list is returned unchanged, suffix
        /// included. Otherwise the old suffix is stripped and counters from 1 are tried. "Road (2)"
        /// with existing "Road (2)" and "Road (1)" tries "Road (1)", then "Road (2)", and returns
        /// "Road (3)". "Lot12" with existing "Lot12" returns "Lot1".
        /// </summary>
        public static string CheckNameAndIncrement(this string newNameBase, List<string> existingNames)
        {
            if (existingNames == null)
            {
                return newNameBase;
            }

            int existNum = 1;
            string returnVal = newNameBase;
            string testTrimEnd;
            bool useParen;
            int incrementAtEnd;
            if (HasIncrementAtEnd(newNameBase, out testTrimEnd, out useParen, out incrementAtEnd))
            { // Remove the increment 
                newNameBase = testTrimEnd;
            }
            while (existingNames.Contains(returnVal))
            { // add an increment until it is a unique name
                if (useParen)
                {
                    returnVal = newNameBase + " (" + existNum.ToString() + ")";
                }
                else
                {
                    returnVal = newNameBase + existNum.ToString();
                }
                existNum++;
            }
            return returnVal;
        }
        /// <summary>
        /// "Use next number" and unknown types try counters from 2 upward. "Sequence from" tries
        /// sequenceFrom first. "Add an offset" tries the old trailing number plus offsetFrom first,
        /// so "Lot12" with offset 100 gives "Lot112". For the last two types, each later attempt
        /// adds one to both the counter and the ref argument, so the caller's next call goes on
        /// from there.
        /// </summary>
        public static string CheckNameAndIncrement(this string newNameBase, List<string> existingNames, string resolutionType, ref int offsetFrom, ref int sequenceFrom)
        {
            int existNum = 1;
            string returnVal = newNameBase;
            string testTrimEnd;
            bool useParen;
            bool isFirstLoop = true;

            int incrementAtEnd;
            if (HasIncrementAtEnd(newNameBase, out testTrimEnd, out useParen, out incrementAtEnd))
            { // Remove the increment 
                newNameBase = testTrimEnd;
            }
            while (existingNames.Contains(returnVal))
            { // add an increment until it is a unique name
                switch (resolutionType)
                {
                    case ("Use next number"):
                        existNum++;
                        break;
                    case ("Sequence from"):
                        if (isFirstLoop)
                        {
                            existNum = sequenceFrom;
                            isFirstLoop = false;
                        }
                        else
                        {
                            existNum++;
                            sequenceFrom += 1;
                        }
                        break;
                    case ("Add an offset"):
                        if (isFirstLoop)
                        {
                            existNum = incrementAtEnd + offsetFrom;
                            isFirstLoop = false;
                        }
                        else
                        {
                            existNum++;
                            offsetFrom += 1;
                        }
                        break;
                    default:
                        existNum++;
                        break;
                }
                if (useParen)
                {
                    returnVal = newNameBase + " (" + existNum.ToString() + ")";
                }
                else
                {
                    returnVal = newNameBase + existNum.ToString();
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Finds the trailing run of digits, or " (digits)", and returns the text before it and the
        /// number. A name with no trailing number gives 1. useParentheses is true when ")" appears
        /// anywhere in the name. An all-digit string such as "123" never finds a start, so it
        /// returns false with "123" unchanged.
        /// </summary>
        private static bool HasIncrementAtEnd(string testStr, out string removedEnd, out bool useParentheses, out int existNum)
        {
            removedEnd = testStr;
            useParentheses = false;
            testStr = testStr.Trim();
            existNum = 1;
            if (string.IsNullOrEmpty(testStr))
            {
                return false;
            }
            if (!(testStr.EndsWith(")") || (char.IsNumber(testStr.Last()))))
            {
                return false;
            }
            useParentheses = testStr.Contains(")");
            for (int i = testStr.Length - 1; i >= 1; i--)
            {
                char newChar = testStr[i - 1];
                if ((newChar == '(') || (!char.IsNumber(newChar)))
                {
                    // For "Road (2)" the scan stops at '(' and gives "Road" and 2. For "Lot12" it
                    // stops at 't' and gives "Lot" and 12.
                    removedEnd = testStr.Substring(0, ((newChar == '(') && testStr.EndsWith(")")) ? i - 1 : i).TrimEnd(null);
                    existNum = testStr.Substring(i).TrimEnd(')').ToInt();
                    return true;
                }
                else if (!char.IsNumber(testStr[i]) && !((testStr[i] == ')') && (i == testStr.Length - 1)))
                {
                    return false;
                }
            }
            removedEnd = testStr;
            return false;
        }
        /// <summary>
        /// Splits at the first "|", so "Base|Roads" gives "Roads" and "A|B|C" gives "B|C". Null,
        /// empty, or text without "|" comes back unchanged.
        /// </summary>
        public static string GetXREFLayerNameRoot(this string xrefLayerName)
        {
            if (string.IsNullOrEmpty(xrefLayerName))
            {
                return xrefLayerName;
            }
            if (!(xrefLayerName.Contains("|")))
            {
                return xrefLayerName;
            }
            string strCopy = xrefLayerName;
            
            int findIndex = strCopy.IndexOf("|");
            return strCopy.Substring(findIndex + 1);
        }
        /// <summary>
        /// Only a leading "." counts, as in ".\a.shp" or "..\a.shp". "data\a.shp" returns false.
        /// </summary>
        public static bool IsRelativePath(this string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            return filePath.StartsWith(".");
        }
        /// <summary>
        /// True for UNC paths, or for a drive letter followed by ":\" or ":/". Length must exceed
        /// 3, so "C:\" alone returns false.
        /// </summary>
        public static bool IsFullPath(this string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            if (filePath.StartsWith(@"\\"))
            {
                return true;
            }
            if (filePath.Length > 3)
            {
                if (((filePath[1] == ':') && (filePath[2] == @"\"[0])) || ((filePath[1] == ':') && (filePath[2] == '/')))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// basePath is treated as a file, so the walk starts in its folder. Each leading ".." drops
        /// three characters, taken as "..\", and moves up one folder. For "..\shp\a.shp" with base
        /// "C:\Proj\dwg\site.dwg", the result is "C:\Proj\shp\a.shp". A path of just "..", or a
        /// walk past the root, throws, and the catch returns "".
        /// </summary>
        public static string GetAbsolutePath(this string relativePath, string basePath)
        {
            if (relativePath == null)
            {
                return null;
            }
            if (basePath == null)
            {
                basePath = System.IO.Path.GetFullPath(".");
            } // end if

            System.IO.FileInfo fInfo = new System.IO.FileInfo(basePath);
            basePath = fInfo.Directory.FullName;
            try
            {
                while (relativePath.StartsWith(".."))
                {
                    relativePath = relativePath.Substring(3);
                    System.IO.FileInfo fInfo2 = new System.IO.FileInfo(basePath);
                    basePath = fInfo2.Directory.FullName;
                }
            }
            catch
            {
                return "";
            }
            // Leading slashes are trimmed so Combine keeps basePath. GetFullPath then resolves any
            // "." segments left in the path.
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, relativePath.TrimStart('\\', '/')));
        }
    }
}
