using System.Windows;
using AeccSHPImportExportApp.PropertySetToolTip;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Lists the files named in an object's property values, resolved on disk; a double click
    /// opens one. OK keeps the search folder for the drawing.
    /// </summary>
    public partial class FileLinksWindow : Window
    {
        public FileLinksWindow(FileLinks fileLinks)
        {
            InitializeComponent();
            DataContext = fileLinks;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            ((FileLinks)DataContext).SaveRootPath();
            DialogResult = true;
        }
    }
}
