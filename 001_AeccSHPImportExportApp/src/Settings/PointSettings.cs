using AeccSHPImportExportApp.Extensions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// View model for point settings; the two observable collections are written to and read from
    /// XML, while every [XmlIgnore] member is runtime-only and is rebuilt or reset after loading.
    /// </summary>
    public class PointSettings : BaseViewModel
    {
        #region Public Properties

        public ObservableCollection<PointSetting> CogoPointSettings { get; set; }
        public ObservableCollection<PointGroupSetting> PointGroupSettings { get; set; }

        [XmlIgnore]
        public string PointGroupSettingsString
        {
            get
            {
                if (PointGroupSettings == null)
                {
                    return "";
                }
                // Joins each group's ToString with commas, so an empty collection gives an empty
                // string just as a null one does.
                return String.Join(",", PointGroupSettings.Select(s => s.ToString()).ToArray());
            }
        }
        [XmlIgnore]
        public Dictionary<string, PointDescriptionKey> FoundDescriptionKeys { get; set; }
        [XmlIgnore]
        public List<UI.StyleItem> LabelStyleNames { get; set; }
        [XmlIgnore]
        public List<UI.LayerItem> LayerNames { get; set; }
        [XmlIgnore]
        public List<UI.StyleItem> StyleNames { get; set; }
        [XmlIgnore]
        public string FileNameAndPath { get; set; }
        [XmlIgnore]
        public bool ShouldSaveAs { get; set; }
        [XmlIgnore]
        public SHPAttributesFound ShpAtts { get; set; }
        #endregion
        #region Public Constructors

        /// <summary>
        /// Passes null to the base view model; every collection is created here so a new instance
        /// is never left with a null list.
        /// </summary>
        public PointSettings():base(null)
        {
            CogoPointSettings = new ObservableCollection<PointSetting>();
            PointGroupSettings = new ObservableCollection<PointGroupSetting>();
            FoundDescriptionKeys = new Dictionary<string, Autodesk.Civil.DatabaseServices.PointDescriptionKey>();
            LabelStyleNames = new List<UI.StyleItem>();
            LayerNames = new List<UI.LayerItem>();
            StyleNames = new List<UI.StyleItem>();
            // New settings point at a file in the temp folder and ShouldSaveAs stays true, so the
            // first save goes through the Save As dialog instead of writing there silently.
            FileNameAndPath = Path.GetTempPath() + "NewPtSettings.xml"; 
            ShouldSaveAs = true;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// PointGroupSettingsString is computed and has no setter, so callers must call this after
        /// editing PointGroupSettings to refresh bound views.
        /// </summary>
        public void NotifyPtGroupChange()
        {
            NotifyPropertyChanged("PointGroupSettingsString");
        }

        /// <summary>
        /// Any failure, including a bad XML file, is reported on the active document's command line
        /// and leaves ptSettings as it was.
        /// </summary>
        public static void OpenPointSettingsFile(ref PointSettings ptSettings, DrawingSettings dwgSettings)
        {
            try
            {
                using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
                {
                    dialog.Title = Properties.Resources.Open_Cogo_Point_Settings_Information_File;
                    dialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                    dialog.GetInitialDirectoryAndApply(Utilities.CommandSettings.InitialDirectoryOpenPointSettingsFileKey);

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The folder is stored only after OK, so a cancelled dialog never changes
                        // the remembered start folder.
                        dialog.SaveInitialDirectory(Utilities.CommandSettings.InitialDirectoryOpenPointSettingsFileKey, Path.GetDirectoryName(dialog.FileName));

                        OpenPointSettingsFile(ref ptSettings, dwgSettings, dialog.FileName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ApplicationServices.Application.
                    DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces ptSettings with the deserialized instance; the constructor's temp path and
        /// ShouldSaveAs are overwritten because the file now has a real location.
        /// </summary>
        private static void OpenPointSettingsFile(ref PointSettings ptSettings, DrawingSettings dwgSettings, string fileName)
        {
            var x = new XmlSerializer(typeof(PointSettings));
            using (var reader = new StreamReader(fileName))
            {
                ptSettings = x.Deserialize(reader) as PointSettings;
                ptSettings.FileNameAndPath = fileName;
                ptSettings.ShouldSaveAs = false;

                var db = HostApplicationServices.WorkingDatabase;

                // Layer presence is checked against the working database before the point settings
                // are linked to their parents.
                db.CheckLayerPresence(new List<SHPSetting>(ptSettings.CogoPointSettings), dwgSettings);

                // Parent links are not stored in the XML, so each point setting, its dynamic block
                // settings and their children are re-linked here; nested parts that are null are
                // skipped.
                foreach (var item in ptSettings.CogoPointSettings)
                {
                    item.FillUseValues();
                    item._parent = ptSettings;
                    if (item.DynBlockSettings != null)
                    {
                        item.DynBlockSettings._parent = item;
                        if (item.DynBlockSettings.DynBlockSettings != null)
                        {
                            foreach (var itm in item.DynBlockSettings.DynBlockSettings)
                            {
                                itm._parent = item.DynBlockSettings;
                            }
                        }
                    }
                }

                ptSettings.ShouldSaveAs = false;
                ptSettings.FileNameAndPath = fileName;

            }
        }

        public static void SavePtSettingsFile(PointSettings ptSettings)
        {
            if (ptSettings == null)
                return;

            XmlSerializer x = new XmlSerializer(typeof(PointSettings));
            // The serializer is built for PointSettings, so only the two collections reach the
            // file; a null FileNameAndPath makes the StreamWriter throw.
            x = new XmlSerializer(typeof(PointSettings));
            using (TextWriter writer = new StreamWriter(ptSettings.FileNameAndPath))
            {
                x.Serialize(writer, ptSettings);
            }
        }

        public static void SaveAsPtSettingsFile(PointSettings ptSettings)
        {
            using (System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                fileDialog.Title = Properties.Resources.Save_Settings_File;
                fileDialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;

                // Starts the dialog at the current path, which is the temp file for settings that
                // have never been saved.
                fileDialog.FileName = ptSettings.FileNameAndPath;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ptSettings.FileNameAndPath = fileDialog.FileName;

                    SavePtSettingsFile(ptSettings);

                    // Cleared only after a successful write, so a failed save still sends the next
                    // save through the dialog.
                    ptSettings.ShouldSaveAs = false;
                }
            }
        }

        /// <summary>
        /// Always replaces both ref arguments with fresh objects; an empty fileName yields
        /// defaults. Errors go to the logger, so the caller receives whatever was assigned before
        /// the failure.
        /// </summary>
        public static void GetPointSettingsWindowInfo(string fileName, ref PointSettings ptSettings, ref DrawingSettings dwgSettings)
        {
            var acDoc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var oDb = acDoc.Database;

            try
            {
                using (Transaction acTrans = oDb.TransactionManager.StartTransaction())
                {
                    ptSettings = new PointSettings();
                    dwgSettings = new DrawingSettings();
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        OpenPointSettingsFile(ref ptSettings, dwgSettings, fileName);
                    }

                    acTrans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage("Edit Point Settings", ex.Message, "");
            }

        }
        #endregion
    }
}
