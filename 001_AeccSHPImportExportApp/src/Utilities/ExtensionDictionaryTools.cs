/*
 * Extension method that returns this add-in's dictionary inside an object's extension dictionary,
 * creating either one when missing within the caller's transaction. It applies the same AeccSSHPI
 * or AeccSSHPINOD rename to ApplicationNODKey that CommandSettings uses. The caller must commit
 * the transaction for new or renamed entries to persist.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.Utilities
{
    public static class ExtensionDictionaryTools
    {
        public static DBDictionary GetApplicationExtensionDictionary(this DBObject obj, Transaction tr)
        {
            ObjectId xDictionaryID = obj.ExtensionDictionary;

            if (xDictionaryID.Equals(ObjectId.Null))
            {
                // CreateExtensionDictionary needs the object open for write, so a read-opened
                // object is upgraded first.
                if (!obj.IsWriteEnabled)
                    obj.UpgradeOpen();

                obj.CreateExtensionDictionary();
                xDictionaryID = obj.ExtensionDictionary;
            }

            DBDictionary xDict = (DBDictionary)tr.GetObject(xDictionaryID, OpenMode.ForWrite);
            // Fix old NOD key name
            if (xDict.Contains("AeccSSHPI") && !xDict.Contains(CommandSettings.ApplicationNODKey)) xDict.SetName("AeccSSHPI", CommandSettings.ApplicationNODKey);
            else if (xDict.Contains("AeccSSHPINOD") && !xDict.Contains(CommandSettings.ApplicationNODKey)) xDict.SetName("AeccSSHPINOD", CommandSettings.ApplicationNODKey);
            DBDictionary AeccNOD;
            if (xDict.Contains(CommandSettings.ApplicationNODKey))
            {
                AeccNOD = tr.GetObject(xDict.GetAt(CommandSettings.ApplicationNODKey), OpenMode.ForWrite) as DBDictionary;
            }
            else
            {
                AeccNOD = new DBDictionary();
                // If adding the new dictionary fails, the method falls back to the entry already
                // stored under the key. That entry is opened for read only, so callers that write
                // to it need write access first.
                try
                {
                    xDict.SetAt(CommandSettings.ApplicationNODKey, AeccNOD);
                    tr.AddNewlyCreatedDBObject(AeccNOD, true);
                }
                catch
                {
                    AeccNOD = (DBDictionary)tr.GetObject(xDict.GetAt(CommandSettings.ApplicationNODKey), OpenMode.ForRead);
                }
            }
            return AeccNOD;
        }
    }
}
