using System.Windows;
using System.Windows.Controls;
using AeccSHPImportExportApp.Connections;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Edits the attribute query of each shapefile to import, over that file's attributes. The
    /// queries are a copy: OK hands them back, Cancel drops them.
    /// </summary>
    public partial class LogicalQueryWindow : Window
    {
        private readonly LogicalQueryHolder _logicalQueryHolder;

        public LogicalQueryWindow(LogicalQueryHolder logicalQueryHolder)
        {
            InitializeComponent();
            _logicalQueryHolder = logicalQueryHolder;
            DataContext = logicalQueryHolder.CopyTo();
        }

        /// <summary>
        /// Keeps the display text and the shapefile filter text of the edited query.
        /// </summary>
        private void buttonQuery_Click(object sender, RoutedEventArgs e)
        {
            var logicalQuery = (LogicalQuery)((Button)sender).DataContext;
            var queryItemHolder = new QueryItemHolder(logicalQuery.Query, AeccSHPImportExportConnection.GetSHPFileInfo(logicalQuery.SHPPathAndFileName));
            if (new QueryWindow(queryItemHolder).ShowModalWindow())
            {
                logicalQuery.Query = queryItemHolder.Query;
                logicalQuery.QuerySHP = queryItemHolder.GetSHPQuery();
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            _logicalQueryHolder.LogicalQueries = ((LogicalQueryHolder)DataContext).LogicalQueries;
            DialogResult = true;
        }
    }
}
