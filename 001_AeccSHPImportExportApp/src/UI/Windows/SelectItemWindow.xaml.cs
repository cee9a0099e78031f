using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Picks one drawing item (site, layer, style, description key...) or, where new names are
    /// allowed, names a new one for the caller to create.
    /// </summary>
    public partial class SelectItemWindow : Window
    {
        private readonly SelectItemModel _model;

        public SelectItemWindow(SelectItemModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            // New names are offered only where the caller passes the names already in use.
            buttonNew.Visibility = model.ExistingNames == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public bool IsNew { get; private set; }
        public string NewName { get; private set; }

        /// <summary>
        /// The chosen item, or the new name when IsNew (the caller may replace it with the item it
        /// creates).
        /// </summary>
        public object ItemToUse { get; set; }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            var window = new NewNameWindow(_model.ExistingNames, "", _model.LabelContent);
            if (window.ShowDialog() == true)
            {
                IsNew = true;
                NewName = window.NewName;
                ItemToUse = NewName;
                DialogResult = true;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (_model.SelectedItem == null)
            {
                return;
            }
            ItemToUse = _model.SelectedItem;
            DialogResult = true;
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, _model.HelpId);
        }
    }
}
