using System;
using System.Globalization;
using System.Windows.Data;

namespace C3DReportPointAlignTable.WPFControls
{
    public class RadioButtonCheckedConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Static fields so XAML can refer to true and false as converter parameters.
        /// </summary>
        public static bool BooleanTrue = true;
        public static bool BooleanFalse = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The RadioButton is checked when the bound value matches its parameter.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When the RadioButton is checked its parameter becomes the bound value,
            // otherwise the bound value is left unchanged.
            if (!(value.Equals(true)))
                return Binding.DoNothing;

            return parameter;
        }
    }
}
