/*
 * Code-behind for a query panel: its button, or checking the filter checkbox, opens a modal query
 * editor on the AllSettings held in DataContext and writes the result into the current setting set
 * once the dialog is confirmed.
 */
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for LogicalQueryUserControl.xaml
    /// </summary>
    public partial class LogicalQueryUserControl : UserControl
    {
        public LogicalQueryUserControl()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RunQueryWindow();
        }

        private void buttonQueryDataToSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        private void checkBoxFilterByQuery_Click(object sender, RoutedEventArgs e)
        {
            // Only checking the box opens the editor; unchecking does nothing in this handler.
            if (this.checkBoxFilterByQuery.IsChecked.Value)
            {
                RunQueryWindow();
            }
        }

        private void RunQueryWindow()
        {
            AllSettings xAllSettings = this.DataContext as AllSettings;
            // Runs before the window is built, since the window receives CurrentLogicalQueryHldr
            // itself.
            xAllSettings.FillLogicalQueryHolder();
            if (WindowUtility.ShowModalWindow(new LogicalQueryWindow(xAllSettings.CurrentLogicalQueryHldr)))
            {
                // UseLogicalQuery follows whether any query remains after editing, even when
                // ShouldSaveQueries is false.
                xAllSettings.CurrentSettingSet.UseLogicalQuery = xAllSettings.CurrentLogicalQueryHldr.HasQueries();
                if (xAllSettings.ShouldSaveQueries)
                {
                    // Empty queries are removed first, so the copy stored on the setting set
                    // leaves them out.
                    xAllSettings.CurrentLogicalQueryHldr.CleanupEmptyQueries();
                    xAllSettings.CurrentSettingSet.LogicalQueryHldr = xAllSettings.CurrentLogicalQueryHldr.CopyTo();
                }
            }
        }
    }
}
