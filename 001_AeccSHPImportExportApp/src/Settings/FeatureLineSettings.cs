/*
 * Manages a named XML file of feature-line settings and its load and save through file dialogs. A
 * new instance points to "NewFlSettings.xml" in the temp folder, with ShouldSaveAs set so the
 * first save asks for a location. Opening deserializes the file, checks the layers it names
 * against the working database, rebuilds each entry's Use flags and records the path. Saving
 * writes the whole collection back to FileNameAndPath. Open errors are reported to the AutoCAD
 * command line or the log, while save errors reach the caller.
 */
using AeccSHPImportExportApp.Extensions;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Utilities;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.IO;
using System.Collections.Generic;
using AeccSHPImportExportApp.Properties;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
// ReSharper disable UnusedMember.Global

namespace AeccSHPImportExportApp.Settings
{
    public class FeatureLineSettings : BaseViewModel
    {

        public ObservableCollection<FeatureLineSetting> FeatLineSettings { get; set; }

        public FeatureLineSettings() : base()
        {
            FeatLineSettings = new ObservableCollection<FeatureLineSetting>();
            // Default target until a file is opened or saved under another name.
            FileNameAndPath = Path.GetTempPath() + "NewFlSettings.xml";
            ShouldSaveAs = true;
        }

        [XmlIgnore]
        public string FileNameAndPath { get; set; }

        [XmlIgnore]
        public bool ShouldSaveAs { get; set; }

        /// <summary>
        /// Shows an open dialog that starts in the folder remembered under its settings key and
        /// saves the chosen folder back for next time. Cancelling leaves flSettings unchanged.
        /// </summary>
        public static void OpenFeatureLineSettingsFile(ref FeatureLineSettings flSettings, DrawingSettings dwgSettings)
        {
            try
            {
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = Resources.Open_Feature_Line_Setting_File;
                    openFileDialog.Filter = Resources.XML_files_xmlxmlAll_files_;
                    openFileDialog.GetInitialDirectoryAndApply(
                      AeccSHPImportExportApp.Utilities.CommandSettings.
                        InitialDirectoryOpenFeatureLineSettingsFileKey);
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        openFileDialog.SaveInitialDirectory(
                          AeccSHPImportExportApp.Utilities.CommandSettings.InitialDirectoryOpenFeatureLineSettingsFileKey,
                          Path.GetDirectoryName(openFileDialog.FileName));
                        OpenFeatureLineSettingsFile(ref flSettings, dwgSettings, openFileDialog.FileName);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Any failure, including in the file read, is written to the active editor instead
                // of propagating.
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + ex.Message);
            }
        }

        private static void OpenFeatureLineSettingsFile(ref FeatureLineSettings flSettings, DrawingSettings dwgSettings, string fileName)
        {
            try
            {
                var ser = new XmlSerializer(typeof(FeatureLineSettings));
                using (StreamReader rd = new StreamReader(fileName))
                {
                    // The caller's reference is replaced here, before the layer check and flag
                    // rebuild, so the caller sees the new object even if a later step throws.
                    flSettings = ser.Deserialize(rd) as FeatureLineSettings;
                }
                // Checks the layers named by the loaded entries against the working database,
                // passing dwgSettings along.
                HostApplicationServices.WorkingDatabase.CheckLayerPresence(new List<SHPSetting>(flSettings.FeatLineSettings), dwgSettings);
                foreach (FeatureLineSetting ss in flSettings.FeatLineSettings)
                {
                    // Use flags are not stored in the XML, so they are rebuilt from the loaded
                    // text values.
                    ss.FillUseValues();
                }
                flSettings.FileNameAndPath = fileName;
                // The object now has a real path, so a plain save can overwrite it without asking.
                flSettings.ShouldSaveAs = false;
            }
            catch (System.Exception ex)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the file at FileNameAndPath. There is no catch here, so IO errors go to the
        /// caller.
        /// </summary>
        public static void SaveFlSettingsFile(FeatureLineSettings flSettings)
        {

            var ser = new XmlSerializer(typeof(FeatureLineSettings));
            ser =
            new XmlSerializer(typeof(FeatureLineSettings));
            using (
              TextWriter writer =
                new StreamWriter(flSettings.FileNameAndPath))
            {
                ser.Serialize(writer, flSettings);
            }
        }

        public static void SaveAsFlSettingsFile(FeatureLineSettings flSettings)
        {
            using (
              SaveFileDialog saveFileDialog1 =
                new SaveFileDialog())
            {
                saveFileDialog1.Title = Resources.Save_Settings_File;
                saveFileDialog1.Filter = Resources.XML_files_xmlxmlAll_files_;
                // Pre-fills the dialog with the current path, which is the temp default for
                // unsaved settings.
                saveFileDialog1.FileName = flSettings.FileNameAndPath;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    flSettings.FileNameAndPath = saveFileDialog1.FileName;
                    FeatureLineSettings.SaveFlSettingsFile(flSettings);
                    // Cleared only after a successful write, because an exception from the save
                    // skips this line.
                    flSettings.ShouldSaveAs = false;
                }
            }
        }

        /// <summary>
        /// Always replaces both references with fresh objects and fills flSettings from fileName
        /// when one is given. A null or empty name yields empty settings.
        /// </summary>
        public static void GetFeatureLineSettingsWindowInfo(string fileName, ref FeatureLineSettings flSettings, ref DrawingSettings dwgSettings)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            try
            {
                // The load runs inside a database transaction that is committed when it succeeds.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    flSettings = new FeatureLineSettings();
                    dwgSettings = new DrawingSettings();
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        FeatureLineSettings.OpenFeatureLineSettingsFile(ref flSettings, dwgSettings, fileName);
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Errors go to the log under the "FLXML" name instead of the command line.
                Logger.AddErrorMessage("Edit Feature Line Settings", ex.Message, "");
                Logger.WriteLog("FLXML");
            }
        }
    }
}
