using System.Windows;
using AeccSHPImportExportApp.SurveyDatabase;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// The survey database import settings; OK keeps the check box choices for the next import.
    /// </summary>
    public partial class SurveyDbImportSettingsWindow : Window
    {
        private readonly SurveyDbImportSettings _settings;

        public SurveyDbImportSettingsWindow(SurveyDbImportSettings settings)
        {
            InitializeComponent();
            _settings = settings;
            DataContext = settings;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            _settings.SaveCheckBoxSettings();
            DialogResult = true;
        }
    }
}
