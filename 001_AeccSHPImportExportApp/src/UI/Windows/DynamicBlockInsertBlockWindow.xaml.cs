using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Picks a block file for a point's dynamic block, to insert into the drawing or to keep as a
    /// reference.
    /// </summary>
    public partial class DynamicBlockInsertBlockWindow : Window
    {
        public DynamicBlockInsertBlockWindow(DynamicBlockImport dynBlkImport)
        {
            InitializeComponent();
            DataContext = dynBlkImport;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = !string.IsNullOrEmpty(((DynamicBlockImport)DataContext).BlockPath);
        }
    }
}
