/*
 * WPF user control whose visual content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace AeccSHPImportExportApp.PropertySetToolTip
{
    public partial class PropertySetToolTipDisplay : UserControl
    {
        public PropertySetToolTipDisplay()
        {
            // Loads the XAML-defined content; named elements stay null until then.
            InitializeComponent();
        }
    }
}
