/*
 * Dialog that shows a SelectPointGroupsModel for the user to check point groups in. OK and Cancel
 * close it with a true or false DialogResult. The checked states stay on the model's items, so the
 * caller reads the selection from the model it passed in, not from the window.
 */
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using C3DReportPointAlignTable.Utilities;
using C3DReportPointAlignTable.WPFControls;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// Interaction logic for SelectPointGroupsWindow.xaml
    /// </summary>
    public partial class SelectPointGroupsWindow : System.Windows.Window
    {
        #region Constructors

        public SelectPointGroupsWindow(SelectPointGroupsModel SelectPtGroupsMdl)
        {
            this.InitializeComponent();

            // SourceInitialized fires after the constructor, once the window's native source
            // exists, so HideMinMax runs then and not during InitializeComponent.
            this.SourceInitialized += new System.EventHandler(this.Window_SourceInitialized);

            // Bindings in the XAML resolve against this model instance.
            DataContext = SelectPtGroupsMdl;

        }

        #endregion

        #region Overridden Functions

        private void Window_SourceInitialized(object sender, System.EventArgs e)
        {
            HideMinMaxButtons.HideMinMax(sender);
        }

        #endregion

        #region Private Functions

        private void buttonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window shown with ShowDialog, where it
            // ends the dialog and becomes that call's return value.
            this.DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void buttonHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplicationServices.Application.InvokeHelp(null,
                "IDH_AECC_PAT_SELECT_POINT_GROUPS_DLG");
        }

        #endregion
    }
}
