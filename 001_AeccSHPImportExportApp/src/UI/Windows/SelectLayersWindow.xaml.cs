/*
 * Lets the user pick layers from BoundaryTrimModel.AllLayerNames, with those already named in
 * LayerNames selected on open. OK writes the selection back as one comma-separated string.
 */
using System.Linq;
using System.Windows;
using AeccSHPImportExportApp.Trim;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Picks layers from the model's list; OK writes them, comma separated, to LayerNames.
    /// </summary>
    public partial class SelectLayersWindow : Window
    {
        private readonly BoundaryTrimModel _model;

        public SelectLayersWindow(BoundaryTrimModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            foreach (LayerItem layer in model.AllLayerNames.Where(l => LayerItem.GetLayerNames(model.LayerNames).Contains(l.LayerName)))
            {
                listBoxLayers.SelectedItems.Add(layer);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Layers A and C selected give "A,C"; none selected gives an empty string.
            _model.LayerNames = string.Join(",", listBoxLayers.SelectedItems.Cast<LayerItem>().Select(l => l.LayerName));
            DialogResult = true;
        }
    }
}
