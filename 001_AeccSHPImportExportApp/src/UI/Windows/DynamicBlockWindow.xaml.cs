using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits a point rule's dynamic blocks: per query, the block to insert and what fills its
    /// dynamic properties (an entered value or a shapefile attribute).
    /// </summary>
    public partial class DynamicBlockWindow : Window
    {
        public DynamicBlockWindow(DynamicBlockSettings dynBlockSettings, DrawingSettings dwgSettings)
        {
            InitializeComponent();
            dynBlockSettings.DwgSettings = dwgSettings;
            DataContext = dynBlockSettings;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
