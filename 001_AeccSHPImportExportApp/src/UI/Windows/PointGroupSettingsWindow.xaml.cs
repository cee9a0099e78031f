using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits the point groups that imported points go into, each with the query its points must
    /// meet. The rows are a copy: OK hands them to the point settings, Cancel drops them.
    /// </summary>
    public partial class PointGroupSettingsWindow : Window
    {
        private readonly PointSettings _ptSettings;
        private readonly SHPAttributesFound _shpAtts;
        private readonly ObservableCollection<PointGroupSetting> _rows;

        public PointGroupSettingsWindow(PointSettings ptSettings, SHPAttributesFound shpAtts, DrawingSettings dwgSettings)
        {
            InitializeComponent();
            _ptSettings = ptSettings;
            _shpAtts = shpAtts;
            PointGroups = dwgSettings.PointGroups;
            _rows = new ObservableCollection<PointGroupSetting>(ptSettings.PointGroupSettings.Select(p => new PointGroupSetting { PointGroupName = p.PointGroupName, Query = p.Query }));
            DataContext = _rows;
        }

        /// <summary>
        /// The drawing's point groups offered in the rows (a new name may be typed).
        /// </summary>
        public IEnumerable<PointGroupItem> PointGroups { get; }

        private void buttonAddRow_Click(object sender, RoutedEventArgs e)
        {
            _rows.Add(new PointGroupSetting { Query = "*" });
        }

        private void buttonRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            foreach (PointGroupSetting row in dataGridPtGroups.SelectedItems.Cast<PointGroupSetting>().ToList())
            {
                _rows.Remove(row);
            }
        }

        private void buttonQuery_Click(object sender, RoutedEventArgs e)
        {
            var row = (PointGroupSetting)((Button)sender).DataContext;
            var window = new QueryWindow(new QueryItemHolder(row.Query, _shpAtts));
            if (window.ShowModalWindow())
            {
                row.Query = window.Query;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            _ptSettings.PointGroupSettings = new ObservableCollection<PointGroupSetting>(_rows.Where(r => !string.IsNullOrEmpty(r.PointGroupName)));
            DialogResult = true;
        }
    }
}
