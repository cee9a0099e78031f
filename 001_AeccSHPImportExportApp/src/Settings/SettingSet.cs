using AeccSHPImportExportApp.Extensions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using AutoApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CivilApp = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// One named setting set; the whole collection of sets is stored as XML text in a drawing
    /// default under ImportSettingsKey.
    /// </summary>
    public class SettingSet : BaseViewModel
    {
        #region Private Fields

        private string _id;
        private string _name;
        private string _featureLineSettingsFileName;
        private string _cogoPointSettingsFileName;
        private string _propertySetsSettingsFileName;
        private string _featureLineStyleName;
        private string _featureLineLayerName;
        private string _featureLineSiteName;
        private string _pointStyleName;
        private string _pointLabelStyleName;
        private string _pointLayerName;
        private string _pointGroupName;
        private bool _UseLogicalQuery;
        #endregion

        #region Public Properties

        public string Id { get { return _id; } set { _id = value; NotifyPropertyChanged("Id"); } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
        public string FeatureLineSettingsFileName
        {
            get
            {
                return _featureLineSettingsFileName;
            }
            set
            {
                _featureLineSettingsFileName = value;
                NotifyPropertyChanged("FeatureLineSettingsFileName");
            }
        }
        public string CogoPointSettingsFileName
        {
            get
            {
                return _cogoPointSettingsFileName;
            }
            set
            {
                _cogoPointSettingsFileName = value;
                NotifyPropertyChanged("CogoPointSettingsFileName");
            }
        }
        public string PropertySetsSettingsFileName
        {
            get
            {
                return _propertySetsSettingsFileName;
            }
            set
            {
                _propertySetsSettingsFileName = value;
                NotifyPropertyChanged("PropertySetsSettingsFileName");
            }
        }
        public string FeatureLineStyleName
        {
            get
            {
                return _featureLineStyleName;
            }
            set
            {
                _featureLineStyleName = value;
                NotifyPropertyChanged("FeatureLineStyleName");
            }
        }
        public string FeatureLineLayerName
        {
            get
            {
                return _featureLineLayerName;
            }
            set
            {
                _featureLineLayerName = value;
                NotifyPropertyChanged("FeatureLineLayerName");
            }
        }
        public string FeatureLineSiteName
        {
            get
            {
                return _featureLineSiteName;
            }
            set
            {
                _featureLineSiteName = value;
                NotifyPropertyChanged("FeatureLineSiteName");
            }
        }
        public string PointStyleName
        {
            get
            {
                return _pointStyleName;
            }
            set
            {
                _pointStyleName = value;
                NotifyPropertyChanged("PointStyleName");
            }
        }
        public string PointLabelStyleName
        {
            get
            {
                return _pointLabelStyleName;
            }
            set
            {
                _pointLabelStyleName = value;
                NotifyPropertyChanged("PointLabelStyleName");
            }
        }
        public string PointLayerName
        {
            get
            {
                return _pointLayerName;
            }
            set
            {
                _pointLayerName = value;
                NotifyPropertyChanged("PointLayerName");
            }
        }
        public string PointGroupName
        {
            get { return _pointGroupName; }
            set
            {
                _pointGroupName = value;
                NotifyPropertyChanged("PointGroupName");
            }
        }

        public bool UseLogicalQuery
        {
            get
            {
                return _UseLogicalQuery;
            }
            set
            {
                _UseLogicalQuery = value;
                NotifyPropertyChanged("UseLogicalQuery");
            }
        }

        public UI.LogicalQueryHolder LogicalQueryHldr { get; set; }

        /// <summary>
        /// Read through AllSettings instead of being stored, so it is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public DrawingSettings DwgSettings { get { return AllSettings.DwgSettings; } }
        [XmlIgnore]
        public ObjectId DefaultSiteObjId { get; set; }

        #endregion

        #region Public Constructors

        public SettingSet() : base(null)
        {
            // Each new instance gets a unique Id; the XmlSerializer also calls this constructor
            // and then overwrites Id with the value from the file.
            Id = Guid.NewGuid().ToString();
            LogicalQueryHldr = new UI.LogicalQueryHolder();
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Returns an empty collection when nothing is stored or reading fails, so callers never
        /// get null from this path; a failure is reported on the command line.
        /// </summary>
        public static ObservableCollection<SettingSet> ReadSettingsFromDWG()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = AutoApp.DocumentManager.MdiActiveDocument;
            try
            {
                using (doc.LockDocument())
                {
                    var settingStr = Utilities.CommandSettings.ReadCommandDefault(Utilities.CommandSettings.ImportSettingsKey, "");
                    if (!String.IsNullOrEmpty(settingStr))
                    {
                        var x = new XmlSerializer(typeof(ObservableCollection<SettingSet>));
                        using (var reader = new StringReader(settingStr))
                        {
                            return x.Deserialize(reader) as ObservableCollection<SettingSet>;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\n" + Properties.Resources.Error_reading_settings + ex.Message);
            }
            return new ObservableCollection<SettingSet>();
        }

        /// <summary>
        /// A null collection writes nothing and keeps the previously stored XML.
        /// </summary>
        public static void WriteSettingsToDWG(ObservableCollection<SettingSet> lblSettings)
        {
            if (lblSettings == null)
                return;
            using (AutoApp.DocumentManager.MdiActiveDocument.LockDocument())
            {
                var x = new XmlSerializer(typeof(ObservableCollection<SettingSet>));
                StringBuilder settingSb = new StringBuilder();
                using (TextWriter writer = new StringWriter(settingSb))
                {
                    x.Serialize(writer, lblSettings);
                }
                Utilities.CommandSettings.WriteCommandDefault(Utilities.CommandSettings.ImportSettingsKey, settingSb.ToString());
            }
        }

        /// <summary>
        /// Takes the style names from the drawing's feature line and point creation command
        /// settings, and the layer names from object layer setting 6 for both, then clears the
        /// linked file names.
        /// </summary>
        public void LoadDefaults()
        {
            CivilDocument civDoc = CivilApp.ActiveDocument;

            var sttngsCr = civDoc.Settings.GetSettings<SettingsCmdCreateFeatureLines>();
            FeatureLineStyleName = sttngsCr.Styles.FeatureLineStyle.Value;
            FeatureLineLayerName = civDoc.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting((SettingsObjectLayerType)6).LayerName;
            // The site and point group start as the sentinel names from AllSettings, not as real
            // drawing objects.
            FeatureLineSiteName = AllSettings.SitelessName;

            var sttngs = civDoc.Settings.GetSettings<SettingsCmdCreatePoints>();
            PointStyleName = sttngs.Styles.Point.Value;
            PointLabelStyleName = sttngs.Styles.PointLabel.Value;
            PointLayerName = civDoc.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting((SettingsObjectLayerType)6).LayerName;
            PointGroupName = AllSettings.NoPointGroup;

            FeatureLineSettingsFileName = "";
            CogoPointSettingsFileName = "";
            PropertySetsSettingsFileName = "";
        }

        /// <summary>
        /// The deep copy is a round trip through XML, so [XmlIgnore] members such as
        /// DefaultSiteObjId are not copied; the copy then receives a new Id so it differs from the
        /// source.
        /// </summary>
        public SettingSet GetCopy()
        {
            SettingSet cpy = new SettingSet();

            //deep copy
            var x = new XmlSerializer(typeof(SettingSet));
            StringBuilder settingSb = new StringBuilder();
            using (TextWriter writer = new StringWriter(settingSb))
            {
                x.Serialize(writer, this);
            }
            using (var reader = new StringReader(settingSb.ToString()))
            {
                cpy = x.Deserialize(reader) as SettingSet;
            }
            cpy.Id = Guid.NewGuid().ToString();
            return cpy;
        }

        public void GetFeaturesFilePath()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Title = Properties.Resources.Select_Feature_Line_Settings_File;
                dialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                dialog.GetInitialDirectoryAndApply(Utilities.CommandSettings.InitialDirectoryGetFeaturesFilePathKey);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.SaveInitialDirectory(Utilities.CommandSettings.InitialDirectoryGetFeaturesFilePathKey, Path.GetDirectoryName(dialog.FileName));

                    FeatureLineSettingsFileName = dialog.FileName;
                }
            }
        }
        public void GetCogoPointFilePath()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Title = Properties.Resources.Select_Point_Settings_File;
                dialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                dialog.GetInitialDirectoryAndApply(Utilities.CommandSettings.InitialDirectoryGetCogoPointFilePathKey);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.SaveInitialDirectory(Utilities.CommandSettings.InitialDirectoryGetCogoPointFilePathKey, Path.GetDirectoryName(dialog.FileName));

                    CogoPointSettingsFileName = dialog.FileName;
                }
            }
        }
        public void GetPropertySetFilePath()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Title = Properties.Resources.Select_Property_Sets_Settings_File;
                dialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                dialog.GetInitialDirectoryAndApply(Utilities.CommandSettings.InitialDirectoryGetPropertySetFilePathKey);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.SaveInitialDirectory(Utilities.CommandSettings.InitialDirectoryGetPropertySetFilePathKey, Path.GetDirectoryName(dialog.FileName));

                    PropertySetsSettingsFileName = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Lookup order: a site named by FeatureLineSiteName in DwgSettings, then the siteless
        /// sentinel giving ObjectId.Null, then the first site in the document, and as a last resort
        /// a new site is created.
        /// </summary>
        public void SetDefaultSiteObjId()
        {
            if (!String.IsNullOrEmpty(FeatureLineSiteName))
            {
                var ls = AllSettings.DwgSettings.Sites.Where(s => s.SiteName == FeatureLineSiteName).Select(s=>s.SiteObjId).ToList();
                if (ls.Count() > 0)
                {
                    DefaultSiteObjId = ls[0];
                    return;
                }
            }
            if (FeatureLineSiteName == AllSettings.SitelessName)
            {
                DefaultSiteObjId = ObjectId.Null;
                return;
            }
            var civDoc = CivilApp.ActiveDocument;
            var ids = civDoc.GetSiteIds();
            // With no sites in the drawing one is created, so this method can modify the drawing.
            if (ids.Count == 0)
            {
                DefaultSiteObjId = Autodesk.Civil.DatabaseServices.Site.Create(civDoc, Properties.Resources.Site_1);
            }
            else
            {
                DefaultSiteObjId = ids[0];
            }
        }

        /// <summary>
        /// Exports this single set in the same collection format as a full export, so the file can
        /// be imported with Import.
        /// </summary>
        public void Export()
        {
            try
            {
                Export(new ObservableCollection<SettingSet>() { this });
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage("Export Settings", ex.Message, "");
            }
        }


        public static void Export(ObservableCollection<SettingSet> sttgSets)
        {
            try
            {
                using (SaveFileDialog fileDialog = new SaveFileDialog())
                {
                    fileDialog.Title = Properties.Resources.Save_Settings_File;
                    fileDialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        XmlSerializer x = new XmlSerializer(typeof(ObservableCollection<SettingSet>));
                        using (TextWriter writer = new StreamWriter(fileDialog.FileName))
                        {
                            x.Serialize(writer, sttgSets);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage("Export Settings", ex.Message, "");
            }
        }

        /// <summary>
        /// Imported sets get new Ids so they never clash with sets already in the drawing; on
        /// failure or cancel an empty collection is returned.
        /// </summary>
        public static ObservableCollection<SettingSet> Import()
        {
            ObservableCollection<SettingSet> sttgSts = new ObservableCollection<SettingSet>();
            try
            {
                using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
                {
                    dialog.Title = Properties.Resources.Open_Setting_Sets_File;
                    dialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                    dialog.GetInitialDirectoryAndApply(Utilities.CommandSettings.InitialDirectoryImportSettingSetKey);

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var x = new XmlSerializer(typeof(ObservableCollection<SettingSet>));
                        using (var reader = new StreamReader(dialog.FileName))
                        {
                            // The folder is stored before parsing, so it is remembered even when
                            // the file then fails to deserialize.
                            dialog.SaveInitialDirectory(Utilities.CommandSettings.InitialDirectoryImportSettingSetKey, Path.GetDirectoryName(dialog.FileName));
                            sttgSts = x.Deserialize(reader) as ObservableCollection<SettingSet>;


                            foreach (var s in sttgSts)
                            {
                                s.Id = Guid.NewGuid().ToString();
                            }

                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage("Import Settings", ex.Message, "");
            }
            return sttgSts;
        }

        #endregion

        #region Public Overrides

        /// <summary>
        /// Used as the display text in lists; returns null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
