/*
 * WPF validation rule that accepts only text that parses as a double and, on failure, also shows a
 * warning box.
 */
using System.Globalization;
using System.Windows.Controls;

namespace C3DReportBreakline.Utils
{
    public class NumberValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double number = 0.0;
            // Non-string values become null and fail; parsing uses the current culture, not the
            // cultureInfo argument.
            bool valid = double.TryParse(value as string, out number);

            if (!valid)
            {
                ShowInvalidInputWindow();
            }

            return new ValidationResult(
              valid,
              "Invalid input");
        }

        static void ShowInvalidInputWindow()
        {
            System.Windows.MessageBox.Show("Invalid input", "Civil 3D", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }
}
