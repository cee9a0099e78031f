/*
 * Holds the rows of a drawing-object query and joins their text forms in order. Each form is a
 * plain concatenation of the rows' own strings, because every row carries its own leading link
 * word. CopyTo makes a detached copy through an XML round trip.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.Query
{
    public class QueryItemDwgHolder : BaseViewModel
    {
        private ObservableCollection<QueryItemDwg> _queryItems;
        private string _query;

        [XmlIgnore]
        public QueryDwgInfo ParentQueryDwgInfo { get; set; }
        public ObservableCollection<QueryItemDwg> QueryItems
        {
            get { return _queryItems; }
            set
            {
                _queryItems = value;
            }
        }

        [XmlIgnore]
        public ObservableCollection<QueryOperator> ComparisonOperators { get; set; }

        /// <summary>
        /// The parent is stored so the rows' FillProperties can reach the drawing's property lists.
        /// </summary>
        public QueryItemDwgHolder(QueryDwgInfo qryDwgInfo) : base(qryDwgInfo)
        {
            QueryItems = new ObservableCollection<QueryItemDwg>();
            ComparisonOperators = new ObservableCollection<QueryOperator>(QuerySettings.ComparisonOperators);
            ParentQueryDwgInfo = qryDwgInfo;

            foreach (var q in QueryItems)
            {
                q.QueryOperators = ComparisonOperators;
            }
        }

        /// <summary>
        /// XmlSerializer in CopyTo needs this parameterless constructor; ParentQueryDwgInfo stays
        /// null here.
        /// </summary>
        public QueryItemDwgHolder() : base(null)
        {
            QueryItems = new ObservableCollection<QueryItemDwg>();
            ComparisonOperators = new ObservableCollection<QueryOperator>(QuerySettings.ComparisonOperators);
            foreach (var q in QueryItems)
            {
                q.QueryOperators = ComparisonOperators;
            }
        }


        // Comparable string of all the query rows.
        [XmlIgnore]
        public string Query
        {
            // Rebuilt from the rows whenever at least one row exists. With no rows, the last text
            // built is kept, so deleting every row does not clear it. Within this class only
            // UpdateQueryEvent raises its change.
            get
            {
                if (_queryItems == null) return _query;
                if (_queryItems.Count() > 0)
                    _query = ToString();

                return _query;
            }
        }


        public void UpdateQueryEvent()
        {
            NotifyPropertyChanged("Query");
        }


        /// <summary>
        /// Deep copy of object by serializing and deserializing object.
        /// </summary>
        /// <returns></returns>
        public QueryItemDwgHolder CopyTo()
        {
            // XmlIgnore members are not serialized, so the copy and its rows come back without
            // ParentQueryDwgInfo or ParentQueryItemDwgHolder; the constructors rebuild the
            // operator lists but not these links. If deserializing yields no holder, an empty one
            // tied to this parent is returned.
            var stringwriter = new StringBuilder();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(QueryItemDwgHolder));

            XmlWriterSettings settings = new XmlWriterSettings();
            using (var writer = XmlWriter.Create(stringwriter, settings))
            {
                xmlSerializer.Serialize(writer, this);
                using (TextReader reader = new StringReader(stringwriter.ToString()))
                {
                    QueryItemDwgHolder cObj = xmlSerializer.Deserialize(reader) as QueryItemDwgHolder;
                    if (cObj == null)
                        cObj = new QueryItemDwgHolder(this.ParentQueryDwgInfo);
                    return cObj;
                }
            }
        }


        /// <summary>
        /// Ready for the Linq Dynamic Util Query
        /// </summary>
        /// <returns></returns>
        public string ToLinqQueryString()
        {
            // Rows are joined with no separator. Each row supplies its own leading && or ||, so
            // the first row should carry no link.
            var query = "";

            foreach (var qI in QueryItems)
            {
                query += qI.ToLinqQueryString();
            }

            return query;
        }


        public override string ToString()
        {
            string query = "";

            foreach (var qI in QueryItems)
            {
                query += qI.ToString();
            }

            return query;
        }
    }
}
