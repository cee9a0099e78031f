/*
 * Value converters for WPF bindings that turn enum values into display strings and back, plus
 * converters for data types and radio buttons. EnumListConverter is both the item list and the
 * converter. Its constructor fills it with one string per enum name, and Convert produces the same
 * string for a bound value, so a bound selection matches an entry in the list. The parenthesis
 * subclasses reuse it for the Parenthesis enum, and the runtime type name decides whether opening
 * or closing brackets are shown. ConvertBack turns bracket strings back into enum names before
 * parsing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using AeccSHPImportExportApp.Query;
using OSGeo.FDO.Schema;
using Themes = AeccSHPUI.Themes;

namespace AeccSHPImportExportApp.UI.Converters
{
  /// <summary>
  /// Derives from ObservableCollection&lt;string&gt;, so one instance can serve as a list's items
  /// source and also as the converter for its selected value; entries follow the order that
  /// Enum.GetNames returns.
  /// </summary>
  public class EnumListConverter<TEnumType> : System.Collections.ObjectModel.ObservableCollection<string>,
    System.Windows.Data.IValueConverter
  {
    public EnumListConverter()
    {
      string[] values = Enum.GetNames(typeof(TEnumType));
      Converters.HumanizeConverter converter = new HumanizeConverter();
      // Compares the runtime type name, so only an instance whose concrete class is
      // ParenthesisLeftListConverter gets opening brackets for the Paren names; any other subclass
      // gets closing brackets.
      Boolean isLeftParenIndex = (this.GetType().Name == "ParenthesisLeftListConverter");

      foreach (string value in values)
      {
        // Parentheses should appear in combobox and when selected show as a 
        // compatible value
        switch (value)
        {
          // Each count name maps to that many brackets, e.g. ThreeParen becomes "(((" in the left
          // list and ")))" in the right list; these strings must stay identical to those in
          // Convert and ConvertBack.
          case "OneParen":
            if (isLeftParenIndex)
            {
              this.Add("(");
            }
            else
            {
              this.Add(")");
            }
            break;
          case "TwoParen":
            if (isLeftParenIndex)
            {
              this.Add("((");
            }
            else
            {
              this.Add("))");
            }
            break;
          case "ThreeParen":
            if (isLeftParenIndex)
            {
              this.Add("(((");
            }
            else
            {
              this.Add(")))");
            }
            break;
          case "FourParen":
            if (isLeftParenIndex)
            {
              this.Add("((((");
            }
            else
            {
              this.Add("))))");
            }
            break;
          case "FiveParen":
            if (isLeftParenIndex)
            {
              this.Add("(((((");
            }
            else
            {
              this.Add(")))))");
            }
            break;
          case "SixParen":
            if (isLeftParenIndex)
            {
              this.Add("((((((");
            }
            else
            {
              this.Add("))))))");
            }
            break;
          case "SevenParen":
            if (isLeftParenIndex)
            {
              this.Add("(((((((");
            }
            else
            {
              this.Add(")))))))");
            }
            break;
          case "EightParen":
            if (isLeftParenIndex)
            {
              this.Add("((((((((");
            }
            else
            {
              this.Add("))))))))");
            }
            break;
          case "NineParen":
            if (isLeftParenIndex)
            {
              this.Add("(((((((((");
            }
            else
            {
              this.Add(")))))))))");
            }
            break;
          case "TenParen":
            if (isLeftParenIndex)
            {
              this.Add("((((((((((");
            }
            else
            {
              this.Add("))))))))))");
            }
            break;
          // None is shown as an empty entry; ConvertBack turns an empty or null string back into
          // None.
          case "None":
            this.Add("");
            break;
          // Any other name is shown in the form that HumanizeConverter.Humanize returns.
          default:
            this.Add(converter.Humanize(value));
            break;
        }
      }
    }
    #region IValueConverter Members
    /// <summary>
    /// Produces the same string the constructor put in the list for this enum value, so a bound
    /// selection finds its entry; value is unboxed directly as TEnumType.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      HumanizeConverter converter = new HumanizeConverter();
      string ret = ((TEnumType)value).ToString();
      // Uses the same type-name test as the constructor, so both sides pick the same bracket
      // direction.
      Boolean isLeftParenIndex = (this.GetType().Name == "ParenthesisLeftListConverter");

      switch (ret)
      {
        case "OneParen":
          if (isLeftParenIndex)
          { ret = "("; }
          else
          { ret = ")"; }
          break;
        case "TwoParen":
          if(isLeftParenIndex)
          { ret = "((";}
          else
          { ret = "))";}
          break;
        case "ThreeParen":
          if (isLeftParenIndex)
          { ret = "(((";}
          else
          { ret = ")))"; }
          break;
        case "FourParen":
          if (isLeftParenIndex)
          { ret = "((((";}
          else
          { ret = "))))"; }
          break;
        case "FiveParen":
          if (isLeftParenIndex)
          {
            ret = "(((((";
          }
          else
          {
            ret = ")))))";
          }
          break;
        case "SixParen":
          if (isLeftParenIndex)
          {
            ret = "((((((";
          }
          else
          {
            ret = "))))))";
          }
          break;
        case "SevenParen":
          if (isLeftParenIndex)
          {
            ret = "(((((((";
          }
          else
          {
            ret = ")))))))";
          }
          break;
        case "EightParen":
          if (isLeftParenIndex)
          {
            ret = "((((((((";
          }
          else
          {
            ret = "))))))))";
          }
          break;
        case "NineParen":
          if (isLeftParenIndex)
          {
            ret = "(((((((((";
          }
          else
          {
            ret = ")))))))))";
          }
          break;
        case "TenParen":
          if (isLeftParenIndex)
          {
            ret = "((((((((((";
          }
          else
          {
            ret = "))))))))))";
          }
          break;
        case "None":
          ret = "";
          break;
        default:
          ret =  converter.Humanize(ret);
          break;
      }

      return ret;
    }

    /// <summary>
    /// Maps a selected display string back to the enum: bracket strings of either direction become
    /// the matching count name, e.g. "))" becomes TwoParen, and the result is then parsed ignoring
    /// case.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string modValue = "";

      if (value != null)
      {
        modValue = value.ToString();
      }

      // Null and empty both become None, matching the empty entry the constructor adds for None.
      if (string.IsNullOrEmpty(modValue))
        modValue = "None";

      switch(modValue)
      {
        case "(":
        case ")":
          modValue = "OneParen";
          break;
        case "((":
        case "))":
          modValue = "TwoParen";
          break;
        case "(((":
        case ")))":
          modValue = "ThreeParen";
          break;
        case "((((":
        case "))))":
          modValue = "FourParen";
          break;
        case "(((((":
        case ")))))":
          modValue = "FiveParen";
          break;
        case "((((((":
        case "))))))":
          modValue = "SixParen";
          break;
        case "(((((((":
        case ")))))))":
          modValue = "SevenParen";
          break;
        case "((((((((":
        case "))))))))":
          modValue = "EightParen";
          break;
        case "(((((((((":
        case ")))))))))":
          modValue = "NineParen";
          break;
        case "((((((((((":
        case "))))))))))":
          modValue = "TenParen";
          break;
      }

      // Strings not matched above are passed to Enum.Parse as they are; text that does not parse
      // as a TEnumType value makes Parse throw, and null is returned instead.
      try
      {
        return (Enum.Parse(typeof(TEnumType), modValue, /*ignore case*/true));
      }
      catch (Exception)
      {
        return null;
      }
    }
    #endregion
    
  }

  /// <summary>
  /// Lists the Parenthesis values as opening brackets; the behaviour comes entirely from its class
  /// name being checked in EnumListConverter.
  /// </summary>
  public class ParenthesisLeftListConverter : EnumListConverter<AeccSHPImportExportApp.Query.Parenthesis>,
    System.Windows.Data.IValueConverter
  {
    public ParenthesisLeftListConverter()
    { }
  }

  /// <summary>
  /// Uses the same enum as the left converter, but because its type name differs it shows closing
  /// brackets.
  /// </summary>
  public class ParenthesisRightListConverter : EnumListConverter<AeccSHPImportExportApp.Query.Parenthesis>,
    System.Windows.Data.IValueConverter
  {
    public ParenthesisRightListConverter()
    { }
  }

  // Conversion from datatype to the enum datatype
  public class DataTypeEnumConverter : System.Windows.Data.IValueConverter
  {
    /// <summary>
    /// Reinterprets the incoming value through int as Themes.DataType, so the two enums are matched
    /// by numeric value, not by name.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return ((Themes.DataType)(int)value);
    }

    /// <summary>
    /// Casts the value straight to the DataType enum from the OSGeo.FDO.Schema using directive.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return ((DataType)value);
    }
  }

  /// <summary>
  /// Uses the shared enum-to-string logic for the Operator enum.
  /// </summary>
  public class SetOperatorListConverter : EnumListConverter<AeccSHPImportExportApp.Query.Operator>,
    System.Windows.Data.IValueConverter
  {
    public SetOperatorListConverter()
    { }
  }

   /// <summary>
   /// Binds a group of radio buttons to one value: each button passes its own value as the
   /// converter parameter.
   /// </summary>
   public class RadioButtonCheckedConverter : System.Windows.Data.IValueConverter
  {
    public static bool BooleanTrue = true;
    public static bool BooleanFalse = false;

     /// <summary>
    /// If the value is equal to the radiobutton specified by the parameter 
    /// return true, otherwise return false.
    /// </summary>
    /// <param name="value">The data from the binding.</param>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public object Convert(
      object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      // Equals is called on the bound value, so the comparison uses the equality of that value's
      // type against the parameter.
      return value.Equals(parameter);
    }

    /// <summary>
    /// If radiobutton is checked return the radiobutto value otherwise
    /// do nothing to prevent the binding source (the radiobutton value)
    /// to be set until the other radiobutton is checked first
    /// on the checked and then on the unchecked event.
    /// </summary>
    /// <param name="value">The checked state of the radiobutton.</param>
    /// <param name="parameter">The radiobutton value.</param>
    /// <returns></returns>
    public object ConvertBack(
      object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      // For buttons with parameters A and B, checking B writes B; the following unchecked event on
      // A returns DoNothing, so the source stays B.
      if (value.Equals(true))
      {
       return parameter;
      }
      else
      {
      return System.Windows.Data.Binding.DoNothing;
      }
    }
  }
}
