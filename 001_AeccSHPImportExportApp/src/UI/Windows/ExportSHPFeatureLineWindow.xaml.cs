using System.Windows;
using AeccSHPImportExportApp.Export;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Chooses the shapefile that the selected lines are written to, the distances that turn
    /// their arcs into segments and the properties written as attributes.
    /// </summary>
    public partial class ExportSHPFeatureLineWindow : Window
    {
        public ExportSHPFeatureLineWindow(SHPExportInformation shpExportInformation)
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

        /// <summary>
        /// A Pick button asks for its distance in the drawing with the window set aside.
        /// </summary>
        private void buttonPick_Click(object sender, RoutedEventArgs e)
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(this))
            {
                ((SHPExportInformation)DataContext).SelectDistance.Execute(((FrameworkElement)sender).Tag);
            }
        }
    }
}
