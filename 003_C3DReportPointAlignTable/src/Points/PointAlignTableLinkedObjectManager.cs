/*
 * Keeps an in-memory map from each report table's ObjectId to the ObjectIds of the objects that
 * table is linked to. It answers lookups in both directions: table to objects and object to
 * tables. SaveToDatabase writes only the list of table ids into a link dictionary found through
 * NODHelper. LoadFromDatabase reads that list back and then reads each table's linked ids from the
 * table's extension dictionary. Before adding each table, AddValidatedLinks drops tables and
 * linked objects that can no longer be opened.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace C3DReportPointAlignTable.Points
{
    public class PointAlignTableLinkedObjectManager
    {
        /// <summary>
        /// The key is a table ObjectId, and the value holds the ObjectIds of the objects linked to
        /// that table.
        /// </summary>
        private Dictionary<ObjectId, List<ObjectId>> m_dict;

        public PointAlignTableLinkedObjectManager()
        {
            m_dict = new Dictionary<ObjectId, List<ObjectId>>();
        }

        /// <summary>
        /// Adds a point align table link (dictionary)
        /// </summary>
        /// <param name="tblObjId"></param>
        /// <param name="objIds"></param>
        public void AddTableLink(ObjectId tblObjId, List<ObjectId> objIds)
        {
            List<ObjectId> retObjIds;

            // An existing entry is overwritten with the new list rather than merged, so the last
            // call for a table wins.
            if (m_dict.TryGetValue(tblObjId, out retObjIds))
            {
                m_dict[tblObjId] = objIds;
            }
            else
            {
                m_dict.Add(tblObjId, objIds);
            }
            
        }

        /// <summary>
        /// Removes a point align table link
        /// </summary>
        /// <param name="tblObjId"></param>
        /// <returns></returns>
        public bool RemoveTableLink(ObjectId tblObjId)
        {
            if (m_dict.ContainsKey(tblObjId))
            {
                m_dict.Remove(tblObjId);
                return true;
            }

            return false;
        }

        public List<ObjectId> GetLinkedObjects(ObjectId tblObjId)
        {
            List<ObjectId> retObjIds;

            // Returns null, not an empty list, when the table has no entry, so callers must check
            // the result.
            m_dict.TryGetValue(tblObjId, out retObjIds);

            return retObjIds;
        }

        public List<ObjectId> GetLinkedTables(ObjectId to)
        {
            List<ObjectId> retValue = new List<ObjectId>();

            // Does a linear scan over every table's list to answer the reverse question: which
            // tables reference the given object id.
            foreach (var tblObj in m_dict.Keys)
            {
                if (GetLinkedObjects(tblObj).Contains(to))
                {
                    retValue.Add(tblObj);
                }
            }

            return retValue;
        }

        public List<ObjectId> GetTableObjIds()
        {

            if (m_dict != null)
            {
                return m_dict.Keys.ToList();
            }

            return new List<ObjectId>();
        }

        public bool Contains(ObjectId key)
        {
            // Matches against the linked object ids, not the table keys. A table id that is only a
            // key makes this return false.
            foreach(var tbl in m_dict.Keys)
            {
                List<ObjectId> val = null;
                if (m_dict.TryGetValue(tbl,out val) )
                {
                    //does this tbl have any dependencies with key.
                    if (val.Contains(key))
                        return true;
                }
            }
            return false;
        }

        public void SaveToDatabase(Database db)
        {
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary nod = new DBDictionary();
                    ObjectId groupId = NODHelper.GetLinkDictionaryId(db, true);

                    nod = tr.GetObject(groupId, OpenMode.ForRead) as DBDictionary;

                    // Returning inside the using disposes the transaction without Commit, so
                    // nothing is written.
                    if (nod == null)
                    {
                        return;
                    }

                    //get all the tbl ids.
                    NODHelper.WriteObjectIdCollection(nod, tr, Defaults.kPointAlignReportTableObjIdsKey, m_dict.Keys.ToList().ToObjectIdCollection());
                    
                    //Need to save if your transaction saved the database.
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(ex.Message);
            }
        }

        public void LoadFromDatabase(Database db)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // The document is locked because the transactions below open database objects.
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId groupId = NODHelper.GetLinkDictionaryId(db, true);
                var nod = tr.GetObject(groupId, OpenMode.ForRead) as DBDictionary;
                if (nod == null)
                {
                    return;
                }

                //get all the table ids.
                ObjectIdCollection tblObjIds = NODHelper.ReadObjectIdCollection(nod, tr, Defaults.kPointAlignReportTableObjIdsKey);

                // Each table is handled in its own try block. A table that fails, for example one
                // with no extension dictionary, is skipped without stopping the others.
                foreach (ObjectId tbleObjId in tblObjIds)
                {
                    try
                    {
                        var tble = tbleObjId.GetObject(OpenMode.ForRead) as Entity;
                        var tbleDict = tble.GetApplicationExtensionDictionary(tr);
                        //Get the objIds that are tied to this table.
                        ObjectIdCollection watchObjIds = NODHelper.ReadObjectIdCollection(tbleDict, tr, Defaults.kPointAlignReportTableLinkedObjIdsKey);

                        AddValidatedLinks(db, tbleObjId, watchObjIds);
                    }
                    catch (Exception)
                    {

                    }
                }

                //Need to save if your transaction saved the database.
                tr.Commit();
            }
        }

        private void AddValidatedLinks(Database db, ObjectId tbleObjId, ObjectIdCollection watchObjIds)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // Runs as a transaction nested inside the caller's, so objects are opened within the
            // load's transaction scope.
            using (Transaction accTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    List<ObjectId> objIdsToWatch = new List<ObjectId>();


                    // With openErased set to false, opening an erased object throws. The outer
                    // catch then skips the whole table.
                    DBObject tblEnt = accTrans.GetObject(tbleObjId, OpenMode.ForRead, false);

                    if (tblEnt != null) //ensure the table still exists.
                    {
                        foreach (ObjectId linkedId in watchObjIds)
                        {
                            try
                            {
                                // An erased linked object throws here and is caught just below, so
                                // only that id is dropped and the table is kept.
                                DBObject linkedEnt = accTrans.GetObject(linkedId, OpenMode.ForRead, false);
                                if (linkedEnt != null) //ensure the linked object still exists.
                                {
                                    objIdsToWatch.Add(linkedId);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                        //Add the valid tble object to the list if its in there.
                        m_dict.Add(tbleObjId, objIdsToWatch);
                    }
                }
                catch (Exception)
                {
                    ed.WriteMessage("\nFiltered out link from an erased object.");
                }
                // The commit runs even after a caught failure, because the objects were only
                // opened for read.
                accTrans.Commit();
            }
        }
    }
}
