/*
 * Keeps an SHP attribute query both as text and as editable rows, and keeps the two in step.
 * Setting Query parses the text into QueryItem rows through QueryItemBase.GetQueryItemsFromString,
 * and reading Query rebuilds the text from the rows. UseAll stands for the select-all form "*",
 * which has no rows and filters nothing. The add and delete commands edit the rows, then raise
 * Query so bound views read it again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.Query
{
    public class QueryItemHolder : BaseViewModel
    {
        private bool _useAll;

        public ObservableCollection<QueryItem> Queries { get; set; }

        public bool UseAll // Applies to the main group of queries
        {
            get { return _useAll; }
            set { SetProperty(ref _useAll, value, "UseAll"); }
        }

        public ObservableCollection<QueryOperator> ComparisonOperators { get; set; }

        public System.Collections.Generic.List<SHPAttribute> SHPProperties { get; set; }
        public SHPAttributesFound AttsFound { get; set; }

        /// <summary>
        /// Query is assigned before the loop because its setter creates Queries. Each parsed row's
        /// own operator copy is then replaced with this holder's shared list. A null attsFound is
        /// replaced by an empty SHPAttributesFound.
        /// </summary>
        public QueryItemHolder(string query, SHPAttributesFound attsFound) : base(null)
        {
            ComparisonOperators = new ObservableCollection<QueryOperator>(QuerySettings.ComparisonOperators);
            Query = query;
            if (attsFound == null)
                AttsFound = new SHPAttributesFound();
            else
                AttsFound = attsFound;

            SHPProperties = AttsFound.SHPAttributes;
            foreach (var q in Queries)
            {
                q.QueryOperators = ComparisonOperators;
            }
        }


        #region Query Add/Delete Row Commands

        private RelayCommand _addRow;

        public ICommand AddRow
        {
            get { return _addRow ?? (_addRow = new RelayCommand(param => this.OnAddRow())); }
        }

        /// <summary>
        /// A new row gets one bracket on each side, the first operator in the list, and an Or link
        /// unless it is the first row. UseAll is cleared so ToString prints the rows instead of
        /// "*". Errors, such as an empty operator list, are logged rather than thrown.
        /// </summary>
        private void OnAddRow()
        {
            try
            {
                var QQItem = new QueryItem();
                QQItem.ParenthesisRight = Parenthesis.OneParen;
                QQItem.ParenthesisLeft = Parenthesis.OneParen;
                UseAll = false;
                QQItem.QueryOperators = ComparisonOperators;
                QQItem.QueryOp = QQItem.QueryOperators[0];
                if (Queries.Count > 0)
                    QQItem.PreOperator = Operator.Or;

                Queries.Add(QQItem);
                UpdateQueryEvent();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnAddRow", ex.Message);
            }
        }


        private RelayCommand _deleteRow;
        public ICommand DeleteRow
        {
            get { return _deleteRow ?? (_deleteRow = new RelayCommand(param => this.OnDeleteRow())); }
        }

        private void OnDeleteRow()
        {
            try
            {
                // The selected rows are copied to a list first, because removing items from
                // Queries while enumerating it would throw.
                foreach (var q in Queries.Where(r => r.IsSelected == true).ToList())
                {
                    Queries.Remove(q);
                }
                // The row now first has no row before it to link to.
                if (Queries.Count > 0)
                    Queries[0].PreOperator = Operator.None;

                // With no rows left, the query falls back to select-all, "*".
                if (Queries.Count == 0)
                    UseAll = true;
                UpdateQueryEvent();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnDeleteRow", ex.Message);
            }
        }

        #endregion


        // This will parse the query string
        // Convert a query string into a sequence of query items
        private void ConvertQueryStringToQueries(ref string query, ref bool useSelectAll)
        {
            // Empty or null text gives no rows and clears both UseAll and the select-all flag.
            if (string.IsNullOrEmpty(query))
            {
                UseAll = useSelectAll = false;
                Queries = new ObservableCollection<QueryItem>();
                return;
            }

            // Query can contain 0 or more query items and 50 query keywords
            Queries = QueryItemBase.GetQueryItemsFromString(query, out useSelectAll);
            UseAll = useSelectAll;
        }


        private string _query;

        public string Query
        {
            get
            {
                if (Queries == null) return _query; // Should never be null

                // With no rows and no select-all, which is the state after setting empty or null
                // text, the stored text is returned unchanged.
                if (Queries.Any() || UseAll)
                    _query = ToString();

                return _query;
            }
            // The setter replaces Queries with a new collection, so it raises Queries as well as
            // Query for views bound to the old collection.
            set
            {
                _query = value;

                // Do not break binding for UseAll and Queries
                var tmpUseAll = UseAll;
                ConvertQueryStringToQueries(ref _query, ref tmpUseAll);

                UseAll = tmpUseAll;

                NotifyPropertyChanged("Query");
                NotifyPropertyChanged("Queries");
            }
        }


        /// <summary>
        /// Actual query string to use in the SHP filter
        /// </summary>
        /// <returns></returns>
        public string GetSHPQuery()
        {
            var query = "";
            // Select-all filters nothing, whatever rows are still held.
            if (UseAll) return query;

            // Rows are concatenated, each bringing its own AND or OR.
            foreach (var qI in Queries)
            {
                query += qI.ToSHPQueryString();
            }

            return query;
        }


        // Change notification event
        public void UpdateQueryEvent()
        {
            NotifyPropertyChanged("Query");
        }


        /// <summary>
        /// Returns "*" for select-all; otherwise returns the rows' display texts joined with no
        /// separator. This is what the Query getter returns.
        /// </summary>
        public override string ToString()
        {
            if (UseAll) return "*";

            string query = "";

            foreach (var qI in Queries)
            {
                query += qI.ToString();
            }

            return query;
        }
    }
}
