/*
 * Code-behind for the crossing-breaklines user control. After the XAML is loaded, it binds the
 * elevation-difference threshold text box to ElevDifferenceThreshold on the data context, formats
 * it to the active drawing's surface distance precision and validates it with
 * NumberValidationRule. Grid selection changes go to the view model's SelectionChanged command,
 * and the button opens a help topic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using C3DReportBreakline.Utils;

using Autodesk.Civil.ApplicationServices;

namespace C3DReportBreakline.BreaklinesUI
{
    /// <summary>
    /// Interaction logic for CrossingBreaklinesCtrl.xaml
    /// </summary>
    public partial class CrossingBreaklinesCtrl : UserControl
    {
        public CrossingBreaklinesCtrl()
        {

            try
            {

                InitializeComponent();
            }
            catch (System.Exception ex)
            {

                // A load failure is reported and not rethrown, so construction goes on to the
                // binding setup.
                C3DRUtilities.WriteErrorMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, ex.Message + "\n" + (ex.InnerException?.ToString()));
            }

            var surfSettings = CivilApplication.ActiveDocument.Settings.GetSettings<Autodesk.Civil.Settings.SettingsSurface>();
            // The precision comes from the surface settings, so a precision of 3 gives "{0:F3}"
            // and 12.5 shows as "12.500".
            string dynamicStringFormat = "{0:F" + surfSettings.Distance.Precision.Value.ToString() + "}";

            Binding bindingTextBox = new Binding() { Path = new PropertyPath("ElevDifferenceThreshold") };
            bindingTextBox.StringFormat = dynamicStringFormat;
            // This also shows IDataErrorInfo errors from the bound source, on top of the numeric
            // rule added next.
            bindingTextBox.ValidatesOnDataErrors = true;
            bindingTextBox.ValidationRules.Add(new NumberValidationRule());
            txtBoxElevDiffThreashold.SetBinding(TextBox.TextProperty, bindingTextBox);

        }

        /// <summary>
        /// The rows' IsSelected is bound to the crossings, so the view model pans once they are set.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as Models.CrossingBreaklinesMainVM)?.SelectionChanged.Execute(null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_SHP_CROSSING_BREAKLINES_DLG");

        }
    }
}
