/*
 * Keeps the add-in's preferences in three stores. The first is user settings in Settings1, read
 * and written by key. The second is AutoCAD variables created as registry keys under the product
 * root. The third is per-drawing string defaults, kept as Xrecords in a dictionary under
 * ApplicationNODKey in the active drawing's named objects dictionary. Before using that
 * dictionary, both drawing-default methods rename an entry named AeccSSHPI or AeccSSHPINOD to
 * ApplicationNODKey when ApplicationNODKey is absent, so values stored under those names are still
 * found. The read and write methods each run and commit their own transaction on the active
 * document.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.Utilities
{
    public static class CommandSettings
    {
        /// <summary>
        /// Dictionary key for this add-in's data. It is used here under the named objects
        /// dictionary, and by ExtensionDictionaryTools under each object's extension dictionary.
        /// </summary>
        public static readonly string ApplicationNODKey = "AeccSHPNOD";
        public static readonly string ImportCurrentSettingNameKey = "ImportCurrentSettingNameKey";
        public static readonly string RootPathKey = "RootPathKey";
        public static readonly string ImportSettingsKey = "ImportSettingsKey";
        public static readonly string ImportQueriesKey = "ImportQueriesKey";
        public static readonly string SHPFileNameKey = "ImportSHPFileNameKey";
        /// <summary>
        /// The InitialDirectory keys are passed to the dialog folder helpers so each dialog
        /// remembers its own last folder; GetDrawingLocation is one caller.
        /// </summary>
        public static readonly string InitialDirectoryImportPropertySetFromXMLKey = "InitialDirectoryImportPropertySetFromXMLKey";
        public static readonly string InitialDirectoryGetSHPFilesKey = "InitialDirectoryGetSHPFilesKey";
        public static readonly string InitialDirectoryOpenFeatureLineSettingsFileKey = "InitialDirectoryOpenFeatureLineSettingsFileKey";
        public static readonly string InitialDirectoryOpenPointSettingsFileKey = "InitialDirectoryOpenPointSettingsFileKey";
        public static readonly string InitialDirectoryGetFeaturesFilePathKey = "InitialDirectoryGetFeaturesFilePathKey";
        public static readonly string InitialDirectoryGetDrawingLocationKey = "InitialDirectoryGetDrawingLocationKey";
        public static readonly string InitialDirectoryGetCogoPointFilePathKey = "InitialDirectoryGetCogoPointFilePathKey";
        public static readonly string InitialDirectoryFileLinksOpenPathKey = "InitialDirectoryFileLinksOpenPathKey";
        public static readonly string InitialDirectoryGetPropertySetFilePathKey = "InitialDirectoryGetPropertySetFilePathKey";
        public static readonly string InitialDirectoryImportSettingSetKey = "InitialDirectoryImportSettingSetKey";
        public static readonly string InitialDirectoryDbImportGetSettingsFileKey = "InitialDirectoryDbImportGetSettingsFileKey";
        public static readonly string InitialDirectorySSHPAttsGetFromFileKey = "InitialDirectorySSHPAttsGetFromFileKey";
        /// <summary>
        /// Gets a saved preference/ uses the default value if it doesn't exist
        /// </summary>
        /// <param name="key">String</param>
        /// <param name="defaultValue">Object</param>
        /// <param name="storeType">StorageType</param>
        /// <returns>object</returns>
        public static object GetValue(string key, object defaultValue, Variable.StorageType storeType)
        {
            // Only keys declared as properties of Settings1 are read. An undeclared key returns
            // defaultValue instead of throwing.
            if (AeccSHPImportExportApp.Properties.Settings1.Default.Properties[key] != null)
            {
                return AeccSHPImportExportApp.Properties.Settings1.Default[key];
            }
            return defaultValue;
        }
        /// <summary>
        /// Sets a person global preference
        /// </summary>
        /// <param name="key">String</param>
        /// <param name="value">Object</param>
        /// <param name="storeType">StorageType</param>
        public static void SetValue(string key, object value, Variable.StorageType storeType)
        {
            // An undeclared key is ignored without error. A declared key is saved to the user
            // settings at once, so each call writes the settings store.
            if (AeccSHPImportExportApp.Properties.Settings1.Default.Properties[key] != null)
            {
                AeccSHPImportExportApp.Properties.Settings1.Default[key] = value;
                AeccSHPImportExportApp.Properties.Settings1.Default.Save();
            }
        }
        /// <summary>
        /// Version of Variable.CreateNewVariable provided by Autodesk that does not produce any exceptions
        /// Creates a new AutoCAD variable
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="storeType"></param>
        public static void CreateNewVariable(string key, object defaultValue, Variable.StorageType storeType)
        {
            try
            {
                Autodesk.AutoCAD.Runtime.RegistryKey pKey;
                // Opens the product's root key for the current user with write access. A Variables
                // subkey is created if missing, and each variable then gets its own subkey beneath
                // it.
                pKey = Autodesk.AutoCAD.Runtime.Registry.CurrentUser.OpenSubKey(HostApplicationServices.Current.MachineRegistryProductRootKey, true);
                if (!pKey.GetSubKeyNames().Contains("Variables"))
                {
                    pKey.CreateSubKey("Variables");
                }
                pKey = pKey.OpenSubKey("Variables", true);
                // An existing variable key is left as it is, so repeated calls never overwrite a
                // stored value, type or storage setting.
                if (!pKey.GetSubKeyNames().Contains(key))
                {
                    Autodesk.AutoCAD.Runtime.RegistryKey subKey = pKey.CreateSubKey(key);
                    // Only double and string defaults get a PrimaryType value; other types get
                    // none. defaultValue must not be null, since GetType is called on it.
                    switch (defaultValue.GetType().ToString())
                    {
                        case "System.Double":
                            subKey.SetValue("PrimaryType", (int)Autodesk.AutoCAD.Runtime.LispDataType.Double, Microsoft.Win32.RegistryValueKind.DWord);
                            break;
                        case "System.String":
                            subKey.SetValue("PrimaryType", (int)Autodesk.AutoCAD.Runtime.LispDataType.Text, Microsoft.Win32.RegistryValueKind.String);
                            break;
                    }

                    // Storage types other than Drawing and Registry write no StorageType value.
                    switch (storeType)
                    {
                        case Autodesk.AutoCAD.Runtime.Variable.StorageType.Drawing:
                            subKey.SetValue("StorageType", (int)Autodesk.AutoCAD.Runtime.Variable.StorageType.Drawing, Microsoft.Win32.RegistryValueKind.DWord);
                            break;
                        case Autodesk.AutoCAD.Runtime.Variable.StorageType.Registry:
                            subKey.SetValue("StorageType", (int)Autodesk.AutoCAD.Runtime.Variable.StorageType.Registry, Microsoft.Win32.RegistryValueKind.DWord);
                            break;
                    }

                    // The empty value name sets the key's default value, which holds the
                    // variable's initial value.
                    subKey.SetValue("", defaultValue);
                }
            }
            catch (System.Exception)
            {
                // Rethrows the exception unchanged, so registry errors reach the caller with the
                // original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Writes Command string default to the cache
        /// </summary>
        /// <param name="key">String</param>
        /// <param name="val">String</param>
        public static void WriteCommandDefault(string key, string val)
        {
            // Needs an active document; the value goes into that drawing's database and travels
            // with the drawing file.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Opened for write because the method may rename an entry or add the application
                // dictionary.
                DBDictionary NOD = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // Fix old NOD key name
                if (NOD.Contains("AeccSSHPI") && !NOD.Contains(ApplicationNODKey)) NOD.SetName("AeccSSHPI", ApplicationNODKey);
                else if (NOD.Contains("AeccSSHPINOD") && !NOD.Contains(ApplicationNODKey)) NOD.SetName("AeccSSHPINOD", ApplicationNODKey);

                DBDictionary AeccNOD;
                // Reuses the application dictionary when present. Otherwise it creates one, adds
                // it to the named objects dictionary and registers it with the transaction so the
                // commit keeps it.
                if (NOD.Contains(ApplicationNODKey))
                {
                    AeccNOD = (DBDictionary)trans.GetObject(NOD.GetAt(ApplicationNODKey), OpenMode.ForWrite);
                }
                else
                {
                    AeccNOD = new DBDictionary();
                    NOD.SetAt(ApplicationNODKey, AeccNOD);
                    trans.AddNewlyCreatedDBObject(AeccNOD, true);
                }
                Xrecord rec;
                // The value is stored as one TypedValue with group code 1 (text). An existing
                // Xrecord has its data replaced, so writing a key twice keeps only the last value.
                // For example, writing "RootPathKey" as "C:\Data" and then reading that key
                // returns "C:\Data".
                if (AeccNOD.Contains(key))
                {
                    rec = (Xrecord)trans.GetObject(AeccNOD.GetAt(key), OpenMode.ForWrite);
                    rec.Data = new ResultBuffer(new TypedValue(1, val));
                }
                else
                {
                    rec = new Xrecord();
                    rec.Data = new ResultBuffer(new TypedValue(1, val));
                    AeccNOD.SetAt(key, rec);
                    trans.AddNewlyCreatedDBObject(rec, true);
                }

                // Without this commit, the rename, any new dictionary and the Xrecord would all be
                // discarded when the transaction is disposed.
                trans.Commit();
            }
        }
        /// <summary>
        /// Gets a Command string default from the cache
        /// </summary>
        /// <param name="key">String</param>
        /// <param name="defaultValue">String</param>
        /// <returns>String</returns>
        public static string ReadCommandDefault(string key, string defaultValue)
        {
            // Returned when the application dictionary or the key is missing, or when any step
            // below throws.
            string retVal = defaultValue;
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary NOD = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // Fix old location
                try
                {
                    // Upgrades to write only when a rename is needed, then downgrades again so the
                    // reads below work with read access.
                    if (NOD.Contains("AeccSSHPI") || NOD.Contains("AeccSSHPINOD"))
                    {
                        if (!NOD.Contains(ApplicationNODKey))
                        {
                            NOD.UpgradeOpen();
                            if (NOD.Contains("AeccSSHPI")) NOD.SetName("AeccSSHPI", ApplicationNODKey);
                            else if (NOD.Contains("AeccSSHPINOD")) NOD.SetName("AeccSSHPINOD", ApplicationNODKey);
                            NOD.DowngradeOpen();
                        }
                    }
                    
                    if (NOD.Contains(ApplicationNODKey))
                    {
                        DBDictionary AeccNOD = (DBDictionary)trans.GetObject(NOD.GetAt(ApplicationNODKey), OpenMode.ForRead);
                        if (AeccNOD.Contains(key))
                        {
                            // Takes the first TypedValue of the Xrecord as text. An Xrecord with
                            // no data throws here, and the empty catch leaves the default in
                            // place.
                            retVal = ((Xrecord)trans.GetObject(AeccNOD.GetAt(key), OpenMode.ForRead)).Data.AsArray()[0].Value.ToString();
                        }
                    }
                } catch { }
                // Committing keeps any rename made above; reading alone changes nothing.
                trans.Commit();
            }

            return retVal;
        } // End of ReadCommandDefault
    }
}
