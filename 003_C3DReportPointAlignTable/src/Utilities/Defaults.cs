using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace C3DReportPointAlignTable.Utilities
{
    // Summary:
    //              This class performs all the settings and reading and writing of defaults.
    internal class Defaults
    {
        // Summary:
        //              This must be the key used to link of all properties to the settings for this application.
        public const string kSettingsKey = "SettingsKey";
        /// <summary>
        /// Key names below are stored in drawing dictionaries, so renaming one leaves values
        /// already saved in existing drawings unreadable.
        /// </summary>
        public const string kPointAlignReportTableObjIdsKey = "PointAlignReportTableObjIdsKey";

        public const string kApplicationNODKey = "C3DReportPointAlignTableNOD";
        public const string kCompanyDict = "AECC";
        public const string kApplicationDict = "C3DReportPointAlignTable";

        public const string kPointAlignReportTableScaleKey = "PointAlignReportTableScaleKey";
        public const string kPointAlignReportSettingsKey = "PointAlignReportSettingsKey";
        public const string kPointAlign1TableAlignmentsKey = "PointAlign1TableAlignmentsKey";
        public const string kPointAlign2TableAlignmentsKey = "PointAlign2TableAlignmentsKey";
        public const string kPointAlign3TableAlignmentsKey = "PointAlign3TableAlignmentsKey";
        public const string kPointAlignReportTableLinkedObjIdsKey = "PointAlignReportTableLinkedObjIdsKey";

        /// <summary>
        /// Returns defaultValue whenever the application entry, the key or its first text value is
        /// missing or cannot be read.
        /// </summary>
        public static string ReadCommandDefault(string key, string defaultValue)
        {
            string strValue = defaultValue;
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // The NOD is opened for write even though this method only reads from it.
                DBDictionary NODNames = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                try
                {
                    DBDictionary appEntry = (DBDictionary)trans.GetObject(NODNames.GetAt(Defaults.kApplicationNODKey), OpenMode.ForRead);
                    try
                    {
                        Xrecord xrecCmdDefaults = (Xrecord)trans.GetObject(appEntry.GetAt(key), OpenMode.ForRead);
                        ResultBuffer rb1 = xrecCmdDefaults.Data;
                        // Only the first TypedValue is read, and a non-string value throws and
                        // falls back to the default.
                        strValue = (string)rb1.AsArray()[0].Value;
                    }
                    catch { }
                }
                catch { }
                // Committing a transaction that only read is cheaper than letting it abort on
                // dispose.
                trans.Commit();
            }
            return strValue;
        }

        /// <summary>
        /// Writes the specified string value to the application's entry in the named objects dictionary using a
        /// name/value key pair.  Note that the dictionary value that is used can only be an xrecord.
        /// So the string value must be converted into its xrecord format before it can be written.
        /// </summary>
        public static void WriteCommandDefault(string key, string val)
        {
            // The application entry sits directly under the NOD under kApplicationNODKey, not
            // inside the AECC dictionary that NODHelper uses.
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary appEntry = null;
                try
                {
                    appEntry = (DBDictionary)trans.GetObject(namedObjDict.GetAt(Defaults.kApplicationNODKey), OpenMode.ForWrite);
                }
                catch
                {
                    // Reached when the application entry is missing, so it is created and the NOD
                    // must first be opened for write.
                    namedObjDict.UpgradeOpen();
                    appEntry = new DBDictionary();
                    namedObjDict.SetAt(Defaults.kApplicationNODKey, appEntry);
                    trans.AddNewlyCreatedDBObject(appEntry, true);
                }
                Xrecord xrecCmdDefaults = null;
                try
                {
                    xrecCmdDefaults = (Xrecord)trans.GetObject(appEntry.GetAt(key), OpenMode.ForWrite);
                    // Replaces the whole result buffer, so any extra values in an existing xrecord
                    // are dropped.
                    xrecCmdDefaults.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
                }
                catch 
                {
                    // A missing key is handled by creating the xrecord here, which means any other
                    // exception in the try block also lands here and adds a new one.
                    xrecCmdDefaults = new Xrecord();
                    xrecCmdDefaults.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
                    appEntry.SetAt(key, xrecCmdDefaults);
                    trans.AddNewlyCreatedDBObject(xrecCmdDefaults, true);
                }
                trans.Commit();
            }
        }

    }
}
