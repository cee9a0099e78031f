using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// A named table layout: the title and one HeaderInformation per column. Settings are kept as
    /// XML, in the drawing, in each table and in exported files.
    /// </summary>
    public class ReportSetting : BaseViewModel
    {
        #region Fields

        private const string XmlFilter = "Report settings (*.xml)|*.xml|All files (*.*)|*.*";
        private string _name;
        private string _title;

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; NotifyPropertyChanged("Title"); }
        }

        public ObservableCollection<HeaderInformation> HeaderInfo { get; set; }

        #endregion

        #region Constructors

        public ReportSetting()
        {
            Name = "";
            Title = "";
            HeaderInfo = new ObservableCollection<HeaderInformation>();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Deep copy by an XML round trip, like HeaderInformation.GetCopy.
        /// </summary>
        public ReportSetting GetCopy()
        {
            return Deserialize(Serialize(new List<ReportSetting> { this }))[0];
        }

        /// <summary>
        /// The setting a drawing starts with: point number, easting, northing and description, then
        /// station and offset to the first alignment, sorted by that station.
        /// </summary>
        public static ReportSetting CreateDefaultReportSetting(PointsStaOffsetData cmdData)
        {
            ReportSetting setting = new ReportSetting { Name = "Standard", Title = "Point Alignment Table" };
            setting.HeaderInfo.Add(new HeaderInformation(FindProperty(PointsStaOffsetData.PointProperties, "Point Number")) { Header = "Point" });
            setting.HeaderInfo.Add(new HeaderInformation(FindProperty(PointsStaOffsetData.PointProperties, "Easting")) { Header = "Easting" });
            setting.HeaderInfo.Add(new HeaderInformation(FindProperty(PointsStaOffsetData.PointProperties, "Northing")) { Header = "Northing" });
            setting.HeaderInfo.Add(new HeaderInformation(FindProperty(PointsStaOffsetData.PointProperties, "Raw Description")) { Header = "Description" });
            setting.HeaderInfo.Add(new HeaderInformation
            {
                Header = "Station",
                ColumnDataType = DataType.Alignment1,
                ObjProperty = FindProperty(PointsStaOffsetData.AlignmentProperties, "Station"),
                SortBy = true,
            });
            setting.HeaderInfo.Add(new HeaderInformation
            {
                Header = "Offset",
                ColumnDataType = DataType.Alignment1,
                ObjProperty = FindProperty(PointsStaOffsetData.AlignmentProperties, "Offset"),
            });
            return setting;
        }

        /// <summary>
        /// Exports this setting to a file the user chooses.
        /// </summary>
        public void Export()
        {
            Export(new List<ReportSetting> { this });
        }

        /// <summary>
        /// Exports the settings to a file the user chooses; nothing is written on cancel.
        /// </summary>
        public static void Export(IEnumerable<ReportSetting> settings)
        {
            using (SaveFileDialog saveDialog = new SaveFileDialog { Title = "Export Report Settings", Filter = XmlFilter, FileName = "ReportSettings.xml" })
            {
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    Export(settings, saveDialog.FileName);
                }
            }
        }

        public static void Export(IEnumerable<ReportSetting> settings, string fileName)
        {
            File.WriteAllText(fileName, Serialize(settings));
        }

        /// <summary>
        /// Lets the user choose a settings file; "" on cancel.
        /// </summary>
        public static string PickImportFile()
        {
            using (OpenFileDialog openDialog = new OpenFileDialog { Title = "Import Report Settings", Filter = XmlFilter })
            {
                return openDialog.ShowDialog() == DialogResult.OK ? openDialog.FileName : "";
            }
        }

        public static string Serialize(IEnumerable<ReportSetting> settings)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<ReportSetting>));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, settings.ToList());
                return writer.ToString();
            }
        }

        /// <summary>
        /// Empty text gives an empty list.
        /// </summary>
        public static List<ReportSetting> Deserialize(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new List<ReportSetting>();
            }
            XmlSerializer serializer = new XmlSerializer(typeof(List<ReportSetting>));
            using (StringReader reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader) as List<ReportSetting>;
            }
        }

        #endregion

        #region Private Functions

        private static ObjectProperty FindProperty(ObservableCollection<ObjectProperty> properties, string displayName)
        {
            return properties.First(p => p.DisplayPropertyName == displayName);
        }

        #endregion
    }
}
