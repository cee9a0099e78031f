using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AeccSHPImportExportApp.UI
{
    /// <summary>
    /// The attribute queries of a setting set, one per shapefile name; saved with the set.
    /// </summary>
    public class LogicalQueryHolder : BaseViewModel
    {
        public LogicalQueryHolder() : base(null)
        {
            LogicalQueries = new ObservableCollection<LogicalQuery>();
        }

        public ObservableCollection<LogicalQuery> LogicalQueries { get; set; }

        public bool HasFileName(string shpFileName)
        {
            return LogicalQueries.Any(q => q.SHPFileName == shpFileName);
        }

        public bool HasQueries()
        {
            return LogicalQueries.Any(q => !string.IsNullOrEmpty(q.Query));
        }

        /// <summary>
        /// Removes the queries that have no query text.
        /// </summary>
        public void CleanupEmptyQueries()
        {
            foreach (LogicalQuery lq in LogicalQueries.Where(q => string.IsNullOrEmpty(q.Query)).ToList())
            {
                LogicalQueries.Remove(lq);
            }
        }

        /// <summary>
        /// Deep copy by an XML round trip.
        /// </summary>
        public LogicalQueryHolder CopyTo()
        {
            var ser = new XmlSerializer(typeof(LogicalQueryHolder));
            using (var writer = new StringWriter())
            {
                ser.Serialize(writer, this);
                using (var reader = new StringReader(writer.ToString()))
                {
                    return (LogicalQueryHolder)ser.Deserialize(reader);
                }
            }
        }
    }

    /// <summary>
    /// The query for one shapefile: display text and the shapefile filter text.
    /// </summary>
    public class LogicalQuery : BaseViewModel
    {
        private string _query;
        private string _querySHP;

        public LogicalQuery() : base(null)
        {
        }

        public string SHPFileName { get; set; }
        public string SHPPathAndFileName { get; set; }

        public string Query
        {
            get { return _query; }
            set { SetProperty(ref _query, value); }
        }

        public string QuerySHP
        {
            get { return _querySHP; }
            set { SetProperty(ref _querySHP, value); }
        }
    }
}
