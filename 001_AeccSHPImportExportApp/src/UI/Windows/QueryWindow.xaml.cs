using System.Windows;
using AeccSHPImportExportApp.Query;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits an attribute query over a shapefile's attributes, row by row.
    /// </summary>
    public partial class QueryWindow : Window
    {
        public QueryWindow(QueryItemHolder queryItemHolder)
        {
            InitializeComponent();
            DataContext = queryItemHolder;
        }

        /// <summary>
        /// The query text of the rows ("*" for all).
        /// </summary>
        public string Query => ((QueryItemHolder)DataContext).Query;

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
