using System.Windows;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Checks the property sets and properties that a rule stamps on the objects it creates.
    /// </summary>
    public partial class PropertySetSettingsWindow : Window
    {
        public PropertySetSettingsWindow(PropertySetInfoTreeViewModel propSetTreeViewModel)
        {
            InitializeComponent();
            DataContext = propSetTreeViewModel;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
