using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits a name template, putting in the counter, style name and attribute fields.
    /// </summary>
    public partial class TemplateWindow : Window
    {
        public TemplateWindow(NameTemplateModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        public string FormatToUse => ((NameTemplateModel)DataContext).Format;

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
