using System.Linq;
using AeccSHPImportExportApp.Query;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// Puts the imported points that meet the query ("*" for all) into the named point group.
    /// </summary>
    public class PointGroupSetting : BaseViewModel
    {
        private string _pointGroupName;
        private string _query;

        public PointGroupSetting() : base(null)
        {
        }

        public string PointGroupName
        {
            get { return _pointGroupName; }
            set { SetProperty(ref _pointGroupName, value); }
        }

        public string Query
        {
            get { return _query; }
            set { SetProperty(ref _query, value); NotifyPropertyChanged("LinqQuery"); }
        }

        /// <summary>
        /// The query as Dynamic LINQ text.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string LinqQuery
        {
            get
            {
                if (string.IsNullOrEmpty(Query)) return "";
                return string.Concat(QueryItemBase.GetQueryItemsFromString(Query, out bool _).Select(q => q.ToLinqQueryString()));
            }
        }

        public override string ToString()
        {
            return PointGroupName;
        }
    }
}
