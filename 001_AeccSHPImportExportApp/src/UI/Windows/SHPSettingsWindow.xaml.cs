using System.Collections.Generic;
using System.Windows;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits a setting set: its name, its rule files and the defaults for objects no rule covers.
    /// </summary>
    public partial class SHPSettingsWindow : Window
    {
        private readonly SettingSet _settingSet;
        private readonly List<string> _existingNames;
        private readonly string _startName;

        public SHPSettingsWindow(SettingSet settingSet, List<string> existingNames)
        {
            InitializeComponent();
            _settingSet = settingSet;
            _existingNames = existingNames ?? new List<string>();
            _startName = settingSet.Name;
            DataContext = settingSet;
        }

        /// <summary>
        /// A name is required, and may be an existing one only when it is the set's own.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string name = _settingSet.Name;
            if (string.IsNullOrWhiteSpace(name) || name.HasBadCivil3DNameCharacters() || (name != _startName && _existingNames.Contains(name)))
            {
                MessageBox.Show(this, name, Title);
                return;
            }
            DialogResult = true;
        }
    }
}
