/*
 * Code-behind for a property-set tree panel, with four buttons that forward to the tree view model
 * held in DataContext, passing true or false to its ChangeExpandAll or ChangeCheckAll.
 */
using System.Windows;
using System.Windows.Controls;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for AttributeDataUserControl.xaml
    /// </summary>
    public partial class AttributeDataUserControl : UserControl
    {
        public AttributeDataUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each handler casts DataContext with as and calls straight through it, so DataContext
        /// must already be a PropertySetInfoTreeViewModel before any button is clicked, or the
        /// click throws.
        /// </summary>
        private void buttonCollapse_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertySetInfoTreeViewModel).ChangeExpandAll(false);
        }

        private void buttonExpand_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertySetInfoTreeViewModel).ChangeExpandAll(true);
        }

        private void buttonCheckAll_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertySetInfoTreeViewModel).ChangeCheckAll(true);
        }

        private void buttonUnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertySetInfoTreeViewModel).ChangeCheckAll(false);
        }
    }
}
