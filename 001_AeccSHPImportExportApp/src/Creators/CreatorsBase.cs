/*
 * Static helpers shared by object creators: running counters for generated descriptions, numbers
 * and names, erasing an object by id, and storing a file name in an object's application extension
 * dictionary.
 */
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Extensions;


namespace AeccSHPImportExportApp.Creators
{
    public class CreatorsBase
    {
        public static int RawDescriptionNextCounter { get; set; }
        public static int PointNumberNextCounter { get; set; }
        public static int PointNameNextCounter { get; set; }
        public static int FeatureLineNameNextCounter { get; set; }

        public static void EraseFromObjId(ObjectId deleteObjId)
        {
            // Erased ids are skipped; GetObject opens the entity for write even on a locked layer
            // and needs the caller's open transaction.
            if (!deleteObjId.IsErased)
            {
                var ent = deleteObjId.GetObject(OpenMode.ForWrite, false, true) as Entity;
                ent.Erase();
            }
        }

        /// <summary>
        /// Puts the raw-description, point-number and point-name counters back to 1;
        /// FeatureLineNameNextCounter keeps its value.
        /// </summary>
        public static void RestartNumberting()
        {
            RawDescriptionNextCounter = 1;
            PointNumberNextCounter = 1;
            PointNameNextCounter = 1;
        }

        public static void WriteFileName(DBObject ent, string fileName)
        {
            // Start the transaction
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // We should get the application's extension dictionary
                DBDictionary appDict = Utilities.ExtensionDictionaryTools.GetApplicationExtensionDictionary(ent, tr);

                appDict.WriteValue(tr, Utilities.CommandSettings.SHPFileNameKey, fileName);

                // Commit the transaction
                tr.Commit();
            }
        }
    }

}
