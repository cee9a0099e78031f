/*
 * Keeps point/alignment report tables in an AutoCAD drawing in step with the entities they were
 * built from. Document events set up a single static link manager for the active drawing, hook its
 * database and command events, and load the links stored in the drawing; leaving the drawing or
 * starting a save writes the links back. While a command runs, modified or erased linked entities
 * are only queued. When the command ends, queued tables are rebuilt first, then the tables linked
 * to each queued entity, each table at most once, and the queues are cleared. Two commands open a
 * modal window to create a new table or edit a picked one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Windows;
using C3DReportPointAlignTable.Extensions;


[assembly: ExtensionApplication(typeof(C3DReportPointAlignTable.Points.PointsStaOffsetApplication))]
namespace C3DReportPointAlignTable.Points
{
    public class PointsStaOffsetApplication : IExtensionApplication
    {
        /// <summary>
        /// Link store for the drawing last initialized, read by every handler below;
        /// InitializeNewDocument replaces it, so links of other open drawings live only in those
        /// drawings until reloaded.
        /// </summary>
        public static PointAlignTableLinkedObjectManager LinkManager;
        /// <summary>
        /// Linked entities modified or erased during the current command, each id at most once;
        /// OnCommandEnded drains and clears it.
        /// </summary>
        public static ObjectIdCollection EntitiesToUpdate;
        /// <summary>
        /// Tables to rebuild directly when a command ends, before the entity pass; erased ids in it
        /// are skipped.
        /// </summary>
        public static ObjectIdCollection TablesToUpdate;
        /// <summary>
        /// Tables already rebuilt in the current command-end pass, so that several queued entities
        /// sharing one table rebuild it once; cleared with the other queues.
        /// </summary>
        public static List<ObjectId> TablesUpdated;
        /// <summary>
        /// Set by DocumentCreated after it initializes a drawing, so that the following
        /// DocumentActivated skips a second initialization and double subscription;
        /// DocumentActivated then clears it.
        /// </summary>
        public static bool IsNewDocumentLoaded { get; set; }

        public void Initialize()
        {
            IsNewDocumentLoaded = false;
            // No drawing is touched here; per-drawing setup waits for these document events.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
        }

        public void Terminate()
        {
            // Only the active drawing is unsubscribed, and with no active drawing nothing is done;
            // any exception during shutdown is ignored.
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                Database db = doc.Database;
                db.ObjectModified -= OnObjectModified;
                db.ObjectErased -= OnObjectErased;
                db.ObjectAppended -= OnObjectAppended;
                doc.CommandEnded -= OnCommandEnded;
            }
            catch (System.Exception)
            {
                /* Doing nothing. */
            }

        }

        public static bool isCivil3DSaving { get; set; }

        #region Document Manager Events
        /// <summary>
        /// Initializes the new drawing unless the flag is already set, then sets the flag so the
        /// next activation does not initialize it again.
        /// </summary>
        private static void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != null && !IsNewDocumentLoaded)
            {
                InitializeNewDocument(e.Document);
                IsNewDocumentLoaded = true;
            }
        }

        /// <summary>
        /// A drawing is initialized on activation unless its creation just did so; the flag is
        /// cleared either way, so later switches back to an open drawing reload its links.
        /// </summary>
        private static void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != null && !IsNewDocumentLoaded)
            {
                InitializeNewDocument(e.Document);
            }
            IsNewDocumentLoaded = false;
        }

        /// <summary>
        /// Writes the links of the drawing being left, as its next activation loads them from the
        /// drawing, and unsubscribes its events, which that activation subscribes again.
        /// </summary>
        private static void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            // With no link manager nothing was initialized, so there is nothing to write or
            // unsubscribe.
            if (LinkManager != null)
            {
                Database db = e.Document.Database;
                using (e.Document.LockDocument())
                {
                    LinkManager.SaveToDatabase(db);
                }
                db.ObjectModified -= OnObjectModified;
                db.ObjectErased -= OnObjectErased;
                db.ObjectAppended -= OnObjectAppended;
                db.BeginSave -= OnBeginSave;
                e.Document.CommandEnded -= OnCommandEnded;
            }
        }
        /// <summary>
        /// Lets a command run even when no document event has initialized the links yet.
        /// </summary>
        public static void CheckLinkManager(Document doc)
        {
            if (LinkManager == null)
                InitializeNewDocument(doc);
        }

        /// <summary>
        /// Event hooks are attached before the link manager exists, but the handlers only run
        /// later, after LoadFromDatabase has filled the new manager; the queues are recreated
        /// empty, dropping anything queued for the previous drawing.
        /// </summary>
        public static void InitializeNewDocument(Document doc)
        {
            if (doc == null)
                return;

            Database db = doc.Database;
            db.ObjectModified += OnObjectModified;
            db.ObjectErased += OnObjectErased;
            db.ObjectAppended += OnObjectAppended;
            db.BeginSave += OnBeginSave;
            doc.CommandEnded += OnCommandEnded;
            LinkManager = new PointAlignTableLinkedObjectManager();
            EntitiesToUpdate = new ObjectIdCollection();
            TablesUpdated = new List<ObjectId>();
            TablesToUpdate = new ObjectIdCollection(); ;
            LinkManager.LoadFromDatabase(db);
        }
        #endregion

        #region Database Events
        /// <summary>
        /// Only queues the id; tables are rebuilt once the command has ended, so repeated
        /// modifications within one command cost a single rebuild.
        /// </summary>
        private static void OnObjectModified(object sender, ObjectEventArgs e)
        {
            ObjectId id = e.DBObject.ObjectId;
            if (LinkManager.Contains(id) && !EntitiesToUpdate.Contains(id))
            {
                EntitiesToUpdate.Add(id);
            }
        }

        private static void OnObjectErased(object sender, ObjectErasedEventArgs e)
        {
            // Erased is false when an object is unerased, which is ignored here.
            if (e.Erased == true)
            {
                // When RemoveTableLink reports that nothing was removed, the id is handled as a
                // possible linked entity and queued like a modification.
                var id = e.DBObject.ObjectId;
                //There is a table erased, so I will remove it from my database
                //But there is entities erased, so I need to watch if we should
                //update the linked tables.
                if (!LinkManager.RemoveTableLink(id))
                {
                    if (LinkManager.Contains(id) && !EntitiesToUpdate.Contains(id))
                    {
                        {
                            EntitiesToUpdate.Add(id);
                        }
                    }
                }
            }
        }

        private static void OnObjectAppended(object sender, ObjectEventArgs e)
        {
            var db = sender as Database;
            if (db != null)
            {
            }
        }

        private static void OnBeginSave(object sender, DatabaseIOEventArgs e)
        {
            Database db = sender as Database;
            if (db != null)
            {
                // The lock is taken on the active document while the links are written into the
                // database that raised the event.
                using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    LinkManager.SaveToDatabase(db);
                }

            }
        }
        private static void OnCommandEnded(object sender, CommandEventArgs e)
        {
            String command = e.GlobalCommandName;
            // For save commands the entity queue is dropped and nothing is rebuilt; TablesToUpdate
            // and TablesUpdated are left for the next command end.
            if (command == "QSAVE" || command == "SAVE" || command == "SAVEAS")
            {
                EntitiesToUpdate.Clear();
                return;
            }
            // Tables rebuilt here are recorded in TablesUpdated, so the entity pass below skips
            // them.
            foreach (ObjectId id in TablesToUpdate)
            {
                if (!id.IsErased)
                {
                    UpdateLinkedTable(id);
                }
            }

            /*************************/
            /* Entities to be Update */
            /*************************/

            foreach (ObjectId id in EntitiesToUpdate)
            {
                UpdateLinkedEntities(id);
            }
            EntitiesToUpdate.Clear();
            TablesUpdated.Clear();
            TablesToUpdate.Clear();
        }
        /// <summary>
        /// Rebuilds, in one transaction on the active drawing, each table linked to the given
        /// entity that is not erased and not yet rebuilt in this pass. Erased tables are marked as
        /// done so they are not tried again.
        /// </summary>
        private static void UpdateLinkedEntities(ObjectId from)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {

                try
                {
                    foreach (ObjectId tblObjId in LinkManager.GetLinkedTables(from))
                    {
                        if (tblObjId.IsErased)
                        {
                            TablesUpdated.Add(tblObjId);
                            continue;
                        }
                        // Each table has its own try, so one failing table does not stop the
                        // others; WasOpenForUndo and WasErased errors are silent, other errors are
                        // printed.
                        try
                        {
                            if (!TablesUpdated.Contains(tblObjId) && EntitiesToUpdate.Count > 0)
                            {
                                PointsStaOffsetData tableRead = new PointsStaOffsetData(trans, db, tblObjId, false);
                                double scale = 1;
                                // The false flags match the unattended refresh, while
                                // RunReportWindow passes true to the constructor; the returned
                                // scale is not used.
                                tableRead.UpdateTable(false, out scale);
                                TablesUpdated.Add(tblObjId);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Autodesk.AutoCAD.Runtime.Exception exAcad = ex as Autodesk.AutoCAD.Runtime.Exception;
                            if (exAcad != null && exAcad.ErrorStatus != ErrorStatus.WasOpenForUndo && exAcad.ErrorStatus != ErrorStatus.WasErased)
                                ed.WriteMessage("\nAutoCAD exception: {0}", exAcad);
                            else if (exAcad == null)
                                ed.WriteMessage("\nSystem exception: {0}", ex);
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    Autodesk.AutoCAD.Runtime.Exception exAcad = ex as Autodesk.AutoCAD.Runtime.Exception;
                    if (exAcad != null && exAcad.ErrorStatus != ErrorStatus.WasOpenForUndo && exAcad.ErrorStatus != ErrorStatus.WasErased)
                        ed.WriteMessage("\nAutoCAD exception: {0}", exAcad);
                    else if (exAcad == null)
                        ed.WriteMessage("\nSystem exception: {0}", ex);
                }

                // Committed even after errors, so the tables rebuilt before a failure keep their
                // changes.
                trans.Commit();
            }
        }

        /// <summary>
        /// Rebuilds one table in its own transaction and records it in TablesUpdated, where it
        /// stays until OnCommandEnded clears the list.
        /// </summary>
        public static void UpdateLinkedTable(ObjectId tblObjId)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    PointsStaOffsetData tableRead = new PointsStaOffsetData(trans, db, tblObjId, false);
                    double scale = 1;
                    tableRead.UpdateTable(false, out scale);
                    TablesUpdated.Add(tblObjId);
                }
                catch (System.Exception ex)
                {
                    Autodesk.AutoCAD.Runtime.Exception exAcad = ex as Autodesk.AutoCAD.Runtime.Exception;
                    if (exAcad != null && exAcad.ErrorStatus != ErrorStatus.WasOpenForUndo && exAcad.ErrorStatus != ErrorStatus.WasErased)
                        ed.WriteMessage("\nAutoCAD exception: {0}", exAcad);
                    else if (exAcad == null)
                        ed.WriteMessage("\nSystem exception: {0}", ex);
                }

                trans.Commit();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Opens the point/alignment table window on a new table, and places the table when the
        /// window closes with Place Table.
        /// </summary>
        [CommandMethod("CreatePointAlignmentTable")]
        public static void CreatePointAlignmentTable()
        {
            RunReportWindow(ObjectId.Null);
        }

        /// <summary>
        /// Picks a point/alignment table and opens the window on what it was made from; Update
        /// rewrites it in place.
        /// </summary>
        [CommandMethod("EditPointAlignmentTable")]
        public static void EditPointAlignmentTable()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // A null id means nothing was picked, and the command then ends without opening the
            // window.
            ObjectId tblObjId = ed.GetAutoCADTable();
            if (!tblObjId.IsNull)
            {
                RunReportWindow(tblObjId);
            }
        }

        /// <summary>
        /// A null id means a new table; otherwise the window works on the existing table.
        /// </summary>
        private static void RunReportWindow(ObjectId tblObjId)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The link state must exist before the window reads or changes the table.
            CheckLinkManager(doc);
            // The lock and one transaction cover both the window and the table update, and the
            // transaction is committed whether or not the window accepted.
            using (doc.LockDocument())
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = new PointsStaOffsetData(trans, db, tblObjId, true);
                if (ShowReportWindow(cmdData, !tblObjId.IsNull))
                {
                    double scale = 1;
                    // Passing true when the id is null makes UpdateTable create the table rather
                    // than rewrite an existing one.
                    cmdData.UpdateTable(tblObjId.IsNull, out scale);
                }
                trans.Commit();
            }
        }

        private static bool ShowReportWindow(PointsStaOffsetData cmdData, bool updateTable)
        {
            return ShowModalWindow(new ReportWindow_PointsStaOffset(cmdData, updateTable));
        }

        #endregion

        /// <summary>
        /// Blocks until the window closes, then returns true only when the window ended with
        /// DialogResult set to true.
        /// </summary>
        public static bool ShowModalWindow(Window wndw)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(wndw);
            return (bool)wndw.DialogResult;
        }
    }
}
