using Autodesk.AutoCAD.DatabaseServices;
using C3DReportPointAlignTable.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace C3DReportPointAlignTable.Utilities
{
    /// <summary>
    /// Helpers for storing settings and object links in dictionaries in the NOD and in object
    /// extension dictionaries.
    /// </summary>
    public static class NODHelper
    {
        /// <summary>
        /// This method returns the ObjectId of the application's DBDictionary within the AECC dictionary of the NOD.
        /// If the flag to create if it does not exist is false then the object Id could be Null.
        /// </summary>
        public static ObjectId GetLinkDictionaryId(Database db, bool createIfNotExisting)
        {
            ObjectId linkAnalyzerId = ObjectId.Null;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // If the AECC sub dictionary for the NOD doesn't exist then create it.
                DBDictionary namedObjDict = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // An early return inside the using block disposes the transaction without
                // committing, which is fine because nothing was changed yet.
                if (!namedObjDict.Contains(Defaults.kCompanyDict))
                {
                    // This DBDictionary will be the AECC sub-directory for all AECC NOD entries.
                    if (!createIfNotExisting) return ObjectId.Null;

                    DBDictionary aeccDict = new DBDictionary();
                    namedObjDict.UpgradeOpen();
                    namedObjDict.SetAt(Defaults.kCompanyDict, aeccDict);
                    trans.AddNewlyCreatedDBObject(aeccDict, true);

                    // This DBDictionary will be the C3DReportPointAlignTable directory for all NOD entries.
                    DBDictionary lAnalyzerDict = new DBDictionary();
                    // aeccDict was created in this transaction, so it is already open for write
                    // and needs no UpgradeOpen.
                    linkAnalyzerId = aeccDict.SetAt(Defaults.kApplicationDict, lAnalyzerDict);
                    trans.AddNewlyCreatedDBObject(lAnalyzerDict, true);
                }
                // If the application sub dictionary within the AECC subdictionary for the NOD doesn't exist then create it.
                // The AECC subdictionary exists here.
                else
                {
                    DBDictionary aeccDict = (DBDictionary)trans.GetObject(namedObjDict.GetAt(Defaults.kCompanyDict),
                                                       OpenMode.ForRead);
                    if (!aeccDict.Contains(Defaults.kApplicationDict))
                    {
                        if (!createIfNotExisting) return ObjectId.Null;

                        // This DBDictionary will be the C3DReportPointAlignTable directory for all NOD entries.
                        DBDictionary linkAnalyzerDict = new DBDictionary();
                        aeccDict.UpgradeOpen();
                        linkAnalyzerId = aeccDict.SetAt(Defaults.kApplicationDict, linkAnalyzerDict);
                        trans.AddNewlyCreatedDBObject(linkAnalyzerDict, true);
                    }
                    // or get the ObjectId of the C3DReportPointAlignTable sub directory if it does exist within the NOD.
                    else
                    {
                        linkAnalyzerId = aeccDict.GetAt(Defaults.kApplicationDict);
                    }
                }
                // The commit is required so that newly created dictionaries persist, and otherwise
                // the returned id would point to an object that was rolled back.
                trans.Commit();
            }
            return linkAnalyzerId;
        }

        /// <summary>
        /// This method gets the application extension dictionary (C3DReportPointAlignTableNOD) from a display object.
        /// </summary>
        public static DBDictionary GetApplicationExtensionDictionary(this DBObject obj, Transaction tr)
        {
            ObjectId extDictionaryId = obj.ExtensionDictionary;
            if (extDictionaryId.Equals(ObjectId.Null))
            {
                // The caller may pass an object opened for read, and creating an extension
                // dictionary needs write access.
                if (!obj.IsWriteEnabled)
                    obj.UpgradeOpen();

                obj.CreateExtensionDictionary();
                extDictionaryId = obj.ExtensionDictionary;
            }
            DBDictionary extDict = (DBDictionary)tr.GetObject(extDictionaryId, OpenMode.ForWrite);
            return NODHelper.GetSubentry(tr, extDict, Defaults.kApplicationNODKey);
        }

        /// <summary>
        /// This method gets a sub DBDictionary Entry from a parent dictionary, creating it if it does not exist.
        /// </summary>
        public static DBDictionary GetSubentry(Transaction tr, DBDictionary parentEntry, string subentryName)
        {
            // The sub-dictionary is always returned open for write, and it is created when the
            // lookup throws.
            DBDictionary subEntry;
            try
            {
                subEntry = (DBDictionary)tr.GetObject(parentEntry.GetAt(subentryName), OpenMode.ForWrite);
            }
            catch
            {
                parentEntry.UpgradeOpen();
                subEntry = new DBDictionary();
                parentEntry.SetAt(subentryName, subEntry);
                tr.AddNewlyCreatedDBObject(subEntry, true);
            }
            return subEntry;
        }

        #region Methods for ReadObjectId and WriteObjectId
        /// <summary>
        /// Returns Null when the key is absent, and expects the xrecord's first value to be an
        /// ObjectId.
        /// </summary>
        public static ObjectId ReadObjectId(DBDictionary dbDict, Transaction tr, string key)
        {
            if (dbDict.Contains(key))
            {
                // Get the xrecord stored under the key and return its object id.
                Xrecord xRecObjId = (Xrecord)tr.GetObject(dbDict.GetAt(key), OpenMode.ForRead);
                ResultBuffer rb = xRecObjId.Data;
                return (ObjectId)rb.AsArray()[0].Value;
            }
            return ObjectId.Null;
        }

        public static void WriteObjectId(DBDictionary dbDict, Transaction tr, string key, ObjectId objId)
        {
            // If the xrecord already exists with this key then just 
            // change the value of the object id, else create
            // a new xrecord and set the id.
            Xrecord xr = null;
            bool newXRec = false;

            // Object must be upgraded from For Read to for Write.
            dbDict.UpgradeOpen();

            if (dbDict.Contains(key))
            {
                // An entry under this key that is not an Xrecord gives null here, and a new
                // xrecord then replaces it by SetAt.
                xr = tr.GetObject(dbDict.GetAt(key), OpenMode.ForWrite) as Xrecord;
            }

            if (xr == null)
            {
                xr = new Xrecord();
                newXRec = true;
            }

            // Lets deep clone and wblock remap the stored id so it points to the copied object.
            xr.XlateReferences = true;

            ResultBuffer rb1 = new ResultBuffer();
            // A soft pointer does not keep the target from being purged and does not make it
            // owned.
            rb1.Add(new TypedValue((int)DxfCode.SoftPointerId, objId));
            xr.Data = rb1;

            // If the xrecord is new, then add it to the dictionary and 
            // notify the transaction.
            if (newXRec)
            {
                dbDict.SetAt(key, xr);
                tr.AddNewlyCreatedDBObject(xr, true);
            }
        }
        #endregion

        #region Methods for ReadObjectIdCollection and WriteObjectIdCollection
        /// <summary>
        /// Returns an empty collection when the key is absent.
        /// </summary>
        public static ObjectIdCollection ReadObjectIdCollection(DBDictionary dbDict, Transaction tr, string key)
        {
            if (dbDict.Contains(key))
            {
                // Get the xrecord stored under the key and return its object ids.
                Xrecord xRecObjIds = (Xrecord)tr.GetObject(dbDict.GetAt(key), OpenMode.ForRead);
                ResultBuffer rb = xRecObjIds.Data;
                return NODHelper.ToObjectIds(rb);
            }
            // Ids that are null, invalid or erased are dropped when read, so the count can be
            // smaller than what was written.
            return new ObjectIdCollection();
        }

        /// <summary>
        /// Null ids are skipped when written, so passing [A, Null, B] stores two ids.
        /// </summary>
        public static void WriteObjectIdCollection(DBDictionary dbDict, Transaction tr, string key, ObjectIdCollection objIds)
        {
            // If the xrecord already exists with this key then just 
            // change the value of the object ids, else create
            // a new xrecord and set the ids.
            Xrecord xr = null;
            bool newXRec = false;

            // Object must be upgraded from For Read to for Write.
            dbDict.UpgradeOpen();

            if (dbDict.Contains(key))
            {
                xr = tr.GetObject(dbDict.GetAt(key), OpenMode.ForWrite) as Xrecord;
            }

            if (xr == null)
            {
                xr = new Xrecord();
                newXRec = true;
            }

            xr.XlateReferences = true;

            xr.Data = NODHelper.ToResultBuffer(objIds);

            // If the xrecord is new, then add it to the dictionary and 
            // notify the transaction.
            if (newXRec)
            {
                dbDict.SetAt(key, xr);
                tr.AddNewlyCreatedDBObject(xr, true);
            }
        }
        #endregion

        #region Methods for ReadStringValue and WriteStringValue
        /// <summary>
        /// Any failure falls back to defaultValue, including a missing key or a first value that is
        /// not a string.
        /// </summary>
        public static string ReadStringValue(DBDictionary dbDict, Transaction tr, string key, string defaultValue)
        {
            string strValue = defaultValue;
            try
            {
                // Get the xrecord stored under the key and read its string value.
                Xrecord xRecObjIds = (Xrecord)tr.GetObject(dbDict.GetAt(key), OpenMode.ForRead);
                ResultBuffer rb1 = xRecObjIds.Data;
                strValue = (string)rb1.AsArray()[0].Value;
            }
            catch { }
            return strValue;
        }

        /// <summary>
        /// The dictionary must already be open for write when the key is new, because SetAt is
        /// called without UpgradeOpen.
        /// </summary>
        public static void WriteStringValue(DBDictionary dbDict, Transaction tr, string key, string val)
        {
            // If the xrecord already exists with this key then just 
            // change its string value, else create
            // a new xrecord and set the value.
            Xrecord xr = null;
            try
            {
                xr = (Xrecord)tr.GetObject(dbDict.GetAt(key), OpenMode.ForWrite);
                xr.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
            }
            catch
            {
                xr = new Xrecord();
                xr.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
                dbDict.SetAt(key, xr);
                tr.AddNewlyCreatedDBObject(xr, true);
            }
        }
        #endregion

        #region Utility Methods
        public static ObjectIdCollection ToObjectIds(ResultBuffer rb)
        {
            ObjectIdCollection retObjIds = new ObjectIdCollection();
            if (rb != null)
            {
                // Add all the object ids to be returned
                ResultBufferEnumerator rBufEnum = rb.GetEnumerator();
                while (rBufEnum.MoveNext())
                {
                    TypedValue typedValue = rBufEnum.Current;
                    // Each value must be an ObjectId or the cast throws, so this only fits buffers
                    // written by ToResultBuffer.
                    ObjectId objId = (ObjectId)typedValue.Value;
                    // Do not add null or erased object ids to the collection.
                    if (objId != ObjectId.Null && objId.IsValid && !objId.IsErased)
                        retObjIds.Add(objId);
                }
            }
            return retObjIds;
        }

        public static ObjectId ToObjectId(ResultBuffer rb)
        {
            if (rb != null)
            {
                // Return the first object id
                ResultBufferEnumerator rBufEnum = rb.GetEnumerator();
                while (rBufEnum.MoveNext())
                {
                    TypedValue typedValue = rBufEnum.Current;
                    // Only the first entry is read, and an empty buffer returns Null.
                    return (ObjectId)typedValue.Value;
                }
            }
            return ObjectId.Null;
        }
        public static ResultBuffer ToResultBuffer(ObjectId objId)
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)DxfCode.SoftPointerId, objId));
            return rb;
        }
        public static ResultBuffer ToResultBuffer(ObjectIdCollection objIds)
        {
            ResultBuffer rb = new ResultBuffer();
            foreach (ObjectId objId in objIds)
            {
                if (objId != ObjectId.Null)
                    rb.Add(new TypedValue((int)DxfCode.SoftPointerId, objId));
            }
            return rb;
        }
        public static List<ObjectId> ToList(ObjectIdCollection objIdColl)
        {
            List<ObjectId> list = new List<ObjectId>();
            foreach (ObjectId oId in objIdColl)
            {
                list.Add(oId);
            }
            return list;
        }
        #endregion
    }
}
