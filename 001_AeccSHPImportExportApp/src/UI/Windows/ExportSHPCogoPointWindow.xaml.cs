using System.Windows;
using AeccSHPImportExportApp.Export;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Chooses the shapefile that the selected points are written to and the properties written
    /// as its attributes.
    /// </summary>
    public partial class ExportSHPCogoPointWindow : Window
    {
        public ExportSHPCogoPointWindow(SHPExportInformation shpExportInformation)
        {
            InitializeComponent();
            DataContext = shpExportInformation;
        }

        /// <summary>
        /// A file is required.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((SHPExportInformation)DataContext).ExportPathAndFile))
            {
                return;
            }
            DialogResult = true;
        }
    }
}
