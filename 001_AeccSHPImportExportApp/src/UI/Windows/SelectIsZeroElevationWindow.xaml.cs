using System.Windows;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Chooses whether all imported points get zero elevation or only those whose attribute is
    /// true.
    /// </summary>
    public partial class SelectIsZeroElevationWindow : Window
    {
        private readonly SelectZeroElevationModel _model;

        public SelectIsZeroElevationWindow(SelectZeroElevationModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            radioButtonAttribute.IsChecked = !model.ShouldAssignZeroToAllPts;
        }

        /// <summary>
        /// The attribute choice needs an attribute.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (!_model.ShouldAssignZeroToAllPts && string.IsNullOrEmpty(_model.AttributeName))
            {
                return;
            }
            DialogResult = true;
        }
    }
}
