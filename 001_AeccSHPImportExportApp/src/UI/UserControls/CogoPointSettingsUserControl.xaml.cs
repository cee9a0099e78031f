/*
 * Code-behind for a settings panel that builds its XAML content in the constructor and exposes a
 * settable DrawingSettings property for other code to assign.
 */
using System.Windows.Controls;
using AeccSHPImportExportApp.Settings;
using Autodesk.AecPropDataMgd;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for CogoPointSettingsUserControl.xaml
    /// </summary>
    public partial class CogoPointSettingsUserControl : UserControl
    {
        public DrawingSettings DwgSettings { get; set; }
        public CogoPointSettingsUserControl()
        {
            this.InitializeComponent();
        }

    }
}
