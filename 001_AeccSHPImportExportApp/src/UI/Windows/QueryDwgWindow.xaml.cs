using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AeccSHPImportExportApp.Query;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits a saved drawing query: its name, the kind of objects it covers and its rows.
    /// </summary>
    public partial class QueryDwgWindow : Window
    {
        private readonly QueryDwgInfo _queryDwgInfo;
        private readonly List<string> _existingNames;
        private readonly string _startName;

        public QueryDwgWindow(QueryDwgInfo queryDwgInfo, List<string> existingNames)
        {
            InitializeComponent();
            _queryDwgInfo = queryDwgInfo;
            _existingNames = existingNames ?? new List<string>();
            _startName = queryDwgInfo.QueryName;
            DataContext = queryDwgInfo;
        }

        /// <summary>
        /// A name is required, and may be an existing one only when it is the query's own.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string name = _queryDwgInfo.QueryName;
            if (string.IsNullOrWhiteSpace(name) || (name != _startName && _existingNames.Contains(name)))
            {
                MessageBox.Show(this, name, Title);
                return;
            }
            DialogResult = true;
        }

        /// <summary>
        /// A row the user adds gets its holder, as the rows read from the drawing do, so its
        /// property list can be filled.
        /// </summary>
        private void DataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            QueryItemDwg item = (QueryItemDwg)e.NewItem;
            item.ParentQueryItemDwgHolder = _queryDwgInfo.QueryHolder;
            item.FillProperties();
        }
    }
}
