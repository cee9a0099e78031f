using System.Linq;
using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// The import's settings: the setting set with its rule files, the shapefiles, the import
    /// event name, the spatial filter and the attribute queries. The caller reads them back from
    /// DataContext.
    /// </summary>
    public partial class ImportUIWindow : Window
    {
        public ImportUIWindow(AllSettings allSettings)
        {
            InitializeComponent();
            DataContext = allSettings;
        }

        private void buttonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            ((AllSettings)DataContext).GetSHPFiles();
        }

        private void buttonRemoveFiles_Click(object sender, RoutedEventArgs e)
        {
            var allSettings = (AllSettings)DataContext;
            foreach (ImportFileInfo file in listBoxFiles.SelectedItems.Cast<ImportFileInfo>().ToList())
            {
                allSettings.SHPFileNames.Remove(file);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
