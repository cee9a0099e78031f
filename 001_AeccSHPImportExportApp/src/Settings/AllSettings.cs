/*
 * A view model for a shapefile import command. It keeps the setting sets stored in the drawing,
 * the one currently chosen, and a working copy of that set's queries. It also keeps the chosen SHP
 * files, the import event name, the alignment station range, and per-file feature line and COGO
 * point settings read from XML files. The constructor reads the drawing state and then calls
 * LoadSettings, which picks the current set from a name saved in the drawing. SaveSettings writes
 * the sets back. The by-file-name lookups expect the matching LoadXxxFromFile method to have run
 * first, because they iterate the loaded settings without a null check.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;
using Autodesk.Civil.ApplicationServices;
using AeccSHPImportExportApp.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AeccSHPImportExportApp.Settings
{
    public class AllSettings : BaseViewModel
    {
        /// <summary>
        /// These static labels come from resources. DefaultSettings is the name given to the
        /// fallback set that LoadSettings creates, and the other two share the same resource value.
        /// </summary>
        public static string DefaultSettings = Resources.Default_Settings;
        public static string SitelessName = Resources.None;
        public static string NoPointGroup = Resources.None;

        /// <summary>
        /// Order matters here. SettingSets must be read from the drawing before LoadSettings runs,
        /// because LoadSettings searches it. The import event name is checked against the names
        /// already in the drawing's import events and incremented on a clash. DwgSettings is
        /// static, so each new instance replaces the drawing settings shared by every instance.
        /// </summary>
        public AllSettings()
            : base(null)
        {
            SHPFileNames = new System.Collections.ObjectModel.ObservableCollection<ImportFileInfo>();
            // This needs an active document; its name selects the per-drawing import information.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DWGImportInformation = Palette.SHPDwgInfo.GetInstance(doc.Name);
            ExistingImportEventNames = DWGImportInformation.ImportEvents.SHPImportEventsCollection.Select(n => n.ImportEventName).ToList();
            ImportEventName = Resources.Import_Event_.CheckNameAndIncrement(ExistingImportEventNames);
            AttributeFoundValues = new List<SHPAttributesFound>();
            ExistingFeatureLineNames = new List<string>();
            ExistingPointNames = new List<string>();
            SettingSets = SettingSet.ReadSettingsFromDWG();
            LoadSettings();
            DwgSettings = new DrawingSettings();
        }

        private ObservableCollection<SettingSet> _settingSets;
        public ObservableCollection<SettingSet> SettingSets
        {
            get
            {
                return _settingSets;
            }
            set
            {
                _settingSets = value;
                NotifyPropertyChanged("SettingSets");
            }
        }

        private SettingSet _currentSettingSet;
        public SettingSet CurrentSettingSet
        {
            get
            {
                return _currentSettingSet;
            }
            // Choosing a set replaces the working query holder with a CopyTo copy of the set's
            // holder, so edits do not touch the set until SaveSettings. Assigning null keeps the
            // previous working holder.
            set
            {
                _currentSettingSet = value;
                if (_currentSettingSet != null)
                {
                    CurrentLogicalQueryHldr = _currentSettingSet.LogicalQueryHldr.CopyTo();
                }
                NotifyPropertyChanged("CurrentSettingSet");
            }
        }
        private LogicalQueryHolder _currentLogicalQueryHldr;
        public LogicalQueryHolder CurrentLogicalQueryHldr
        {
            get
            {
                return _currentLogicalQueryHldr;
            }
            set
            {
                _currentLogicalQueryHldr = value;
                NotifyPropertyChanged("CurrentLogicalQueryHldr");
            }
        }
        public FeatureLineSettings FeatureLineSettings { get; set; }
        public PointSettings CogoPtSettings { get; set; }
        public PropertySetDWGInfo PropSetsInfo { get; set; }

        public GeoFilterType GeoFilter { get; set; }
        /// <summary>
        /// The file does not read or write this value; it is only carried here.
        /// </summary>
        public String BufferPointsList { get; set; }

        private string _importEventName;
        public string ImportEventName
        {
            get
            {
                return _importEventName;
            }
            set
            {
                _importEventName = value;
                NotifyPropertyChanged("ImportEventName");
            }
        }
        /// <summary>
        /// This list is captured once in the constructor and is not refreshed when import events
        /// change later.
        /// </summary>
        public List<string> ExistingImportEventNames { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<ImportFileInfo> SHPFileNames { get; set; }

        private string _alignName;
        public string AlignmentName
        {
            get
            {
                return _alignName;
            }
            set
            {
                _alignName = value;
                NotifyPropertyChanged("AlignmentName");
            }
        }
        /// <summary>
        /// These station and buffer fields only store values and raise change notifications; this
        /// class does not check that StartStation is less than EndStation.
        /// </summary>
        private double _startStation;
        private double _endStation;
        private double _alignmentBuffer;

        public double StartStation
        {
            get { return _startStation; }
            set
            {
                _startStation = value;
                NotifyPropertyChanged("StartStation");
            }
        }
        public double EndStation
        {
            get { return _endStation; }
            set
            {
                _endStation = value;
                NotifyPropertyChanged("EndStation");
            }
        }
        public double AlignmentBuffer
        {
            get { return _alignmentBuffer; }
            set
            {
                _alignmentBuffer = value;
                NotifyPropertyChanged("AlignmentBuffer");
            }
        }
        /// <summary>
        /// These start empty and are filled only by GetFeatureLineAndCogoPointNames.
        /// </summary>
        public List<string> ExistingPointNames { get; set; }
        public List<string> ExistingFeatureLineNames { get; set; }

        public List<SHPAttributesFound> AttributeFoundValues { get; set; }

        /// <summary>
        /// This is static, so GetPointLabelStyle can use it without an instance. It stays null
        /// until some AllSettings has been constructed.
        /// </summary>
        public static DrawingSettings DwgSettings { get; set; }

        public Palette.SHPDwgInfo DWGImportInformation { get; set; }

        /// <summary>
        /// This flag decides whether SaveSettings writes the working queries into the drawing or
        /// only keeps them in memory.
        /// </summary>
        private bool _shouldSaveQueries;
        public bool ShouldSaveQueries {
            get
            {
                return _shouldSaveQueries;
            }
            set
            {
                _shouldSaveQueries = value;
                NotifyPropertyChanged("ShouldSaveQueries");
            }
        }

        /// <summary>
        /// If the saved name matches a set, that set becomes current and the method returns. If a
        /// name is saved but not found, the first set is made current briefly, then the code falls
        /// through. For example, saved "A" with sets {"B"} first selects B, then adds and selects a
        /// new default set. With no saved name, a default set is always added, whatever sets
        /// already exist.
        /// </summary>
        public void LoadSettings()
        {
            //march thru the setting sets looking for the one last selected - if it's there - use it otherwise create the default one
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string sttingName = "";
            // Any exception from the lookup is swallowed, not only a missing variable, and the
            // empty name is kept.
            try
            {
                sttingName = (string)CommandSettings.GetValue(CommandSettings.ImportCurrentSettingNameKey, "", Autodesk.AutoCAD.Runtime.Variable.StorageType.Drawing);
            }
            catch
            {
                //this happens of variable doesn't exist - which happens - just use "" that is set above.
            }
            if (!string.IsNullOrEmpty(sttingName))
            {
                // Names are compared exactly and case-sensitively; if several sets share the name,
                // the first one in collection order wins.
                List<SettingSet> lst = SettingSets.Where(f => f.Name == sttingName).ToList();
                if (lst.Count != 0)
                {
                    CurrentSettingSet = lst[0];
                }
                else if (SettingSets.Count > 0)
                {
                    CurrentSettingSet = SettingSets[0];
                }
                if (lst.Count != 0)
                {
                    return;
                }
            }

            // LoadDefaults runs after the set becomes current, so the working query holder was
            // copied from the set before its defaults were loaded.
            SettingSet definSettingSet = new SettingSet();
            definSettingSet.Name = DefaultSettings;
            SettingSets.Add(definSettingSet);
            CurrentSettingSet = definSettingSet;
            CurrentSettingSet.LoadDefaults();
        }

        /// <summary>
        /// Does nothing when there is no working query holder, so neither the sets nor the current
        /// name get written in that case.
        /// </summary>
        public void SaveSettings()
        {
            if (CurrentLogicalQueryHldr == null)
            {
                return;
            }
            // Empty queries are removed before either branch, so they are neither saved nor kept
            // in memory.
            CurrentLogicalQueryHldr.CleanupEmptyQueries();
            // When saving queries, the set points at the working holder before the write, so the
            // drawing gets the edited queries.
            if (ShouldSaveQueries)
            {
                CurrentSettingSet.LogicalQueryHldr = CurrentLogicalQueryHldr;
            }
            SettingSet.WriteSettingsToDWG(SettingSets);

            // This saved name is what LoadSettings reads on the next run in this drawing.
            CommandSettings.SetValue(CommandSettings.ImportCurrentSettingNameKey, CurrentSettingSet.Name, Autodesk.AutoCAD.Runtime.Variable.StorageType.Drawing);
            // When not saving queries, the drawing was written with the set's old holder; only now
            // does the set take the working holder, so the edits last for this session only.
            // Either way, the set and the working holder are afterwards the same object.
            if (!ShouldSaveQueries)
            {
                CurrentSettingSet.LogicalQueryHldr = CurrentLogicalQueryHldr;
            }
        }

        /// <summary>
        /// An empty file name yields empty settings without error. On any read or parse failure,
        /// the error is logged and the user is asked to continue. "No" throws an Exception with the
        /// message "UserEndedCommand"; "Yes" continues with empty settings.
        /// </summary>
        public void LoadFeatureLineSettingsFromFile()
        {
            if (string.IsNullOrEmpty(CurrentSettingSet.FeatureLineSettingsFileName))
            {
                FeatureLineSettings = new FeatureLineSettings();
                return;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FeatureLineSettings));
                using (StreamReader reader = new StreamReader(CurrentSettingSet.FeatureLineSettingsFileName))
                {
                    FeatureLineSettings = serializer.Deserialize(reader) as FeatureLineSettings;
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorMessage("Opening Feature Line Settings file: ", ex.Message, CurrentSettingSet.FeatureLineSettingsFileName);
                DialogResult dlgResult = MessageBox.Show(Resources.Error_in_loading_Feature_Line_File_continue,
                    Resources.Error_Loading_Feature_Line_Settings, MessageBoxButtons.YesNo);
                if (dlgResult == DialogResult.No)
                {
                    throw new Exception("UserEndedCommand");
                }
                FeatureLineSettings = new FeatureLineSettings();
            }
        }

        /// <summary>
        /// This follows the same rules as the feature line loader: empty name gives empty settings,
        /// and a failure asks the user. The dialog result is also checked for Cancel.
        /// </summary>
        public void LoadCogoPointSettingsFromFile()
        {
            if (string.IsNullOrEmpty(CurrentSettingSet.CogoPointSettingsFileName))
            {
                CogoPtSettings = new PointSettings();
                return;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PointSettings));
                using (StreamReader reader = new StreamReader(CurrentSettingSet.CogoPointSettingsFileName))
                {
                    CogoPtSettings = serializer.Deserialize(reader) as PointSettings;
                    // Each loaded point setting is linked back to the collection that holds it,
                    // since the loop sets the back reference only after deserialization.
                    foreach (PointSetting ptSetting in CogoPtSettings.CogoPointSettings)
                    {
                        ptSetting._parent = CogoPtSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorMessage("Opening CogoPoint Settings file: ", ex.Message, CurrentSettingSet.CogoPointSettingsFileName);
                DialogResult dlgResult = MessageBox.Show(Resources.Error_in_loading_Cogo_Points_File_continue, 
                    Resources.Error_Loading_Cogo_Point_Settings, MessageBoxButtons.YesNo);
                if (dlgResult == DialogResult.No || dlgResult == DialogResult.Cancel)
                {
                    throw new Exception("UserEndedCommand");
                }
                CogoPtSettings = new PointSettings();
            }
        }

        /// <summary>
        /// Unlike the other two loaders, an empty file name sets PropSetsInfo to null. A failure
        /// only writes a message to the command line, with no prompt and no exception. PropSetsInfo
        /// then keeps whatever value it had before.
        /// </summary>
        public void LoadPropertySetsSettingsFromFile()
        {
            try
            {
                if (string.IsNullOrEmpty(CurrentSettingSet.PropertySetsSettingsFileName))
                {
                    PropSetsInfo = null;
                    return;
                }
                XmlSerializer serializer = new XmlSerializer(typeof(PropertySetDWGInfo));
                using (StreamReader reader = new StreamReader(CurrentSettingSet.PropertySetsSettingsFileName))
                {
                    PropSetsInfo = serializer.Deserialize(reader) as PropertySetDWGInfo;
                }
            }
            catch (Exception ex)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\n" + Resources.Error_loading_Property_Set_Information_ + ex.Message);
            }
        }

        /// <summary>
        /// Each setting's comma-separated name patterns are grouped into a dictionary keyed by
        /// pattern, and every group whose pattern wildcard-matches fileName is merged into the
        /// result. A setting listing two patterns that both match the file is added twice. Settings
        /// with an empty pattern are never returned. If nothing matches, an empty
        /// FeatureLineSettings is returned, not null.
        /// </summary>
        public FeatureLineSettings GetFeatureLineSettingsByFileName(string fileName)
        {
            Dictionary<string, FeatureLineSettings> settingsByFileName = new Dictionary<string, FeatureLineSettings>();
            FeatureLineSettings ret = new FeatureLineSettings();

            foreach (FeatureLineSetting flSetting in FeatureLineSettings.FeatLineSettings)
            {
                if (!string.IsNullOrEmpty(flSetting.SHPFileNameFormat))
                {
                    if (flSetting.SHPFileNameFormat.Contains(","))
                    {
                        // Pieces are not trimmed, so "a*, b*" yields the key " b*" with a leading
                        // space; empty pieces from ",," are dropped.
                        foreach (string shpFormat in flSetting.SHPFileNameFormat.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            AddFeatureLineSettingsToList(settingsByFileName, shpFormat, flSetting);
                        }
                    }
                    else
                    {
                        AddFeatureLineSettingsToList(settingsByFileName, flSetting.SHPFileNameFormat, flSetting);
                    }
                }
            }
            // Dictionary keys follow ordinal, case-sensitive equality, so "Road*" and "road*" form
            // separate groups. Each is still matched case-insensitively here.
            foreach (string fileKey in settingsByFileName.Keys)
            {
                if (fileKey.IsMatchWithWildcardCaseInsensitive(fileName))
                {
                    foreach (FeatureLineSetting flSetting in settingsByFileName[fileKey].FeatLineSettings)
                    {
                        ret.FeatLineSettings.Add(flSetting);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirrors GetFeatureLineSettingsByFileName for COGO point settings, with the same
        /// grouping, duplicate and empty-result behaviour; CogoPtSettings must already be loaded.
        /// </summary>
        public PointSettings GetCogoPointSettingsByFileName(string fileName)
        {
            Dictionary<string, PointSettings> settingsByFileName = new Dictionary<string, PointSettings>();
            PointSettings ret = new PointSettings();

            foreach (PointSetting ptSetting in CogoPtSettings.CogoPointSettings)
            {
                if (!string.IsNullOrEmpty(ptSetting.SHPFileNameFormat))
                {
                    if (ptSetting.SHPFileNameFormat.Contains(","))
                    {
                        foreach (string shpFormat in ptSetting.SHPFileNameFormat.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            AddPointSettingsToList(settingsByFileName, shpFormat, ptSetting);
                        }
                    }
                    else
                    {
                        AddPointSettingsToList(settingsByFileName, ptSetting.SHPFileNameFormat, ptSetting);
                    }
                }
            }

            foreach (string fileKey in settingsByFileName.Keys)
            {
                if (fileKey.IsMatchWithWildcardCaseInsensitive(fileName))
                {
                    foreach (PointSetting ptSetting in settingsByFileName[fileKey].CogoPointSettings)
                    {
                        ret.CogoPointSettings.Add(ptSetting);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends the setting to the group for this exact pattern, creating the group on first
        /// use.
        /// </summary>
        static private void AddFeatureLineSettingsToList(Dictionary<string, FeatureLineSettings> settingsByFileName, string shpFileFormatName, FeatureLineSetting flSetting)
        {
            if (settingsByFileName.ContainsKey(shpFileFormatName))
            {
                settingsByFileName[shpFileFormatName].FeatLineSettings.Add(flSetting);
            }
            else
            {
                FeatureLineSettings newFL = new FeatureLineSettings();
                newFL.FeatLineSettings.Add(flSetting);
                settingsByFileName.Add(shpFileFormatName, newFL);
            }
        }
        private void AddPointSettingsToList(Dictionary<string, PointSettings> settingsByFileName, string shpFileFormatName, PointSetting ptSetting)
        {
            if (settingsByFileName.ContainsKey(shpFileFormatName))
            {
                settingsByFileName[shpFileFormatName].CogoPointSettings.Add(ptSetting);
            }
            else
            {
                PointSettings newPt = new PointSettings();
                newPt.CogoPointSettings.Add(ptSetting);
                settingsByFileName.Add(shpFileFormatName, newPt);
            }
        }

        /// <summary>
        /// The first style whose name matches exactly is used; an unknown name gives ObjectId.Null,
        /// which callers must handle.
        /// </summary>
        public ObjectId GetPointStyle(string styleName)
        {
            List<StyleItem> styles = DwgSettings.PointStyles.Where(p => p.StyleName == styleName).ToList();
            return (styles.Count == 0) ? ObjectId.Null : styles.First().StyleId;
        }
        public static ObjectId GetPointLabelStyle(string lblStyleName)
        {
            List<StyleItem> lblStyles = DwgSettings.PointLabelStyles.Where(p => p.StyleName == lblStyleName).ToList();
            return (lblStyles.Count == 0) ? ObjectId.Null : lblStyles.First().StyleId;
        }
        /// <summary>
        /// This reads the names from the active Civil document each time, replacing the lists the
        /// constructor left empty.
        /// </summary>
        public void GetFeatureLineAndCogoPointNames()
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ExistingFeatureLineNames = civDoc.GetFeatureLineNames();
            ExistingPointNames = civDoc.GetPointNames();
        }

        /// <summary>
        /// Opens a multi-select file dialog that starts in the last saved folder. After OK, it
        /// saves the folder of the first chosen file for next time. Files are added only when
        /// Contains, using ImportFileInfo's own equality, finds no existing entry. The change
        /// notification is raised even when the dialog is cancelled.
        /// </summary>
        public void GetSHPFiles()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Multiselect = true;
                ofd.Title = Resources.Select_SHP_Files_to_Import;
                ofd.Filter = Resources.ESRI_Shapefile_shpshpAll_files_;
                ofd.GetInitialDirectoryAndApply(CommandSettings.InitialDirectoryGetSHPFilesKey);
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    ofd.SaveInitialDirectory(CommandSettings.InitialDirectoryGetSHPFilesKey, Path.GetDirectoryName(ofd.FileNames[0]));
                    foreach (string fileName in ofd.FileNames)
                    {
                        ImportFileInfo fileInfo = new ImportFileInfo(fileName);
                        if (!SHPFileNames.Contains(fileInfo))
                        {
                            SHPFileNames.Add(fileInfo);
                        }
                    }
                }
            }
            NotifyPropertyChanged("SHPFileNames");
        }
        /// <summary>
        /// This guards against both a missing DwgSettings and a null alignment list before
        /// counting.
        /// </summary>
        public bool HasAlignments()
        {
            if (DwgSettings == null)
            {
                return false;
            }
            if (DwgSettings.Alignments == null)
            {
                return false;
            }
            return DwgSettings.Alignments.Count > 0;
        }
        /// <summary>
        /// Ensures each selected file has a query in the working holder. New files get an entry
        /// with empty query strings, while existing entries keep their query but take the file's
        /// current path. Entries are matched by file name, not path, so two files with the same
        /// name in different folders share one query. CurrentLogicalQueryHldr must not be null
        /// here.
        /// </summary>
        public void FillLogicalQueryHolder()
        {
            foreach (ImportFileInfo shpFileName in SHPFileNames)
            {
                if (!CurrentLogicalQueryHldr.HasFileName(shpFileName.FileName))
                {
                    LogicalQuery lq = new LogicalQuery();
                    lq.SHPFileName = shpFileName.FileName;
                    lq.SHPPathAndFileName = shpFileName.PathAndFileName;
                    lq.Query = "";
                    lq.QuerySHP = "";
                    CurrentLogicalQueryHldr.LogicalQueries.Add(lq);
                }
                else
                {
                    foreach (LogicalQuery lq in CurrentLogicalQueryHldr.LogicalQueries.Where(p => p.SHPFileName == shpFileName.FileName).ToList())
                    {
                        lq.SHPPathAndFileName = shpFileName.PathAndFileName;
                    }
                }
            }

        }
        /// <summary>
        /// Each imported set is renamed to avoid existing names. The caller's list is extended with
        /// every accepted name, so later sets in the same batch also avoid earlier ones. The first
        /// imported set becomes current, which also replaces the working queries. The collection is
        /// re-sorted at the end.
        /// </summary>
        public void ImportSettingSets(List<string> existingNames)
        {
            ObservableCollection<SettingSet> importedSettingSets = SettingSet.Import();
            bool first = true; //used for setting new current to the first one imported
            foreach(SettingSet newSetting in importedSettingSets)
            {
                string nm = newSetting.Name.CheckNameAndIncrement(existingNames);
                newSetting.Name = nm;
                SettingSets.Add(newSetting);
                existingNames.Add(newSetting.Name);
                if (first)
                {
                    CurrentSettingSet = newSetting;
                    first = false;
                }
            }
            SortSettingSets();
        }
        /// <summary>
        /// Sorts in place with Move, so bound views see individual moves rather than a new
        /// collection. For example, [C,A,B] becomes [A,C,B] after moving A, then [A,B,C] after
        /// moving B, and C is already in place. IndexOf relies on SettingSet equality to find each
        /// item.
        /// </summary>
        public void SortSettingSets()
        {
            List<SettingSet> settingsSorted = SettingSets.OrderBy(x => x.Name).ToList();
            foreach (SettingSet set in settingsSorted)
            {
                SettingSets.Move(SettingSets.IndexOf(set), settingsSorted.IndexOf(set));
            }
        }
        /// <summary>
        /// Raises change notifications for both the set list and the current set so bound views
        /// refresh after the sets were changed in place.
        /// </summary>
        public void UpdateSettingSets()
        {
            NotifyPropertyChanged("SettingSets");
            NotifyPropertyChanged("CurrentSettingSet");
        }
        public void TriggerSettingSetsChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
        /// <summary>
        /// Two instances are equal when both the current set and the set collection compare equal
        /// with ==. For the collection, that is reference equality, so separately built instances
        /// normally differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AllSettings asObj = obj as AllSettings;
            if (asObj == null)
            {
                return false;
            }
            else
            {
                return CurrentSettingSet == asObj.CurrentSettingSet && SettingSets == asObj.SettingSets;
            }
        }

        /// <summary>
        /// This hashes the same two members Equals compares, starting at 27 with a multiplier of 7,
        /// and uses unchecked so overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int ret = 27;
                ret = (ret * 7) + (CurrentSettingSet != null ? CurrentSettingSet.GetHashCode() : 0);
                ret = (ret * 7) + (SettingSets != null ? SettingSets.GetHashCode() : 0);
                return ret;
            }
        }
    }
}
