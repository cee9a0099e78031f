using System.Windows;
using AeccSHPImportExportApp.Trim;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// The boundary trim settings, bound to a BoundaryTrimModel. The model hides the window while
    /// the boundary is drawn or picked and while the objects to trim are picked.
    /// </summary>
    public partial class BoundaryTrimWindow : Window
    {
        public BoundaryTrimWindow(BoundaryTrimModel model)
        {
            InitializeComponent();
            model.BoundaryTrimWindow = this;
            DataContext = model;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
