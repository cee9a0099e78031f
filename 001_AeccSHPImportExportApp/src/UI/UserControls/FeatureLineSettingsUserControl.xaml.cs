/*
 * Code-behind for a settings panel that builds its XAML content in the constructor and carries a
 * settable DrawingSettings reference for other code.
 */
using System.Windows.Controls;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for FeatureLineSettingsUserControl.xaml
    /// </summary>
    public partial class FeatureLineSettingsUserControl : UserControl
    {
        public DrawingSettings DwgSettings { get; set; }
        public FeatureLineSettingsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
