using C3DReportPointAlignTable.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace C3DReportPointAlignTable.WPFControls
{
    // In order to add an extra item in the list of this Converter, add it to the end of the enum ObjectType
    // or DataType type.

    public class EnumListConverter<TEnumType> : ObservableCollection<string>, IValueConverter
    {
        public EnumListConverter()
        {
            // The list holds every enum name in declaration order with spaces added, so that it
            // matches what Convert shows.
            string[] enumItems = Enum.GetNames(typeof(TEnumType));

            foreach (var item in enumItems)
            {
                Add(item.AddSpaces());
            }
        }

        // This method formats the Enum by adding spaces between its words.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string obj = ((TEnumType)value).ToString();
            return obj.AddSpaces();
        }

        // This method formats the Enum by removing spaces, otherwise it wont parse next time round.
        public object ConvertBack(object value, Type targetType, object parameter,
          CultureInfo culture)
        {
            string paramValue = "";
            if (value != null) paramValue = value.ToString();
            // Empty text maps to "None", so the enum needs a None member or null is returned.
            if (String.IsNullOrEmpty(paramValue)) paramValue = "None";
            paramValue = paramValue.RemoveWhiteSpaceQuery();
            try
            {
                // Spaces are removed and the match ignores case, so "Point Number" parses back to
                // PointNumber.
                return Enum.Parse(typeof(TEnumType), paramValue, true);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
