/*
 * Adds property set definitions from an XML file, finds drawing objects by the SHP file name
 * stored on them, erases objects, and shows hover tooltips with entity details, property set
 * values and Ctrl+click file links. Two static flags, set by the toolbar functions, decide whether
 * the editor's PointMonitor and the ToolTipOpened events are subscribed, and the document events
 * move those subscriptions when the active drawing changes. On each cursor update the point
 * monitor stores in _toolTipObjectId the first hovered object that has property set data. The
 * tooltip handler then builds the tooltip for that object and clears the id. A Windows message
 * filter records Ctrl and left-button presses so the next monitor event can open the links of the
 * object under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using Application = Autodesk.Civil.ApplicationServices.CivilApplication;
using Document = Autodesk.Civil.ApplicationServices.CivilDocument;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.PropertySetToolTip;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Placement;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Xml.Serialization;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using System.IO;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI.Windows;
using System.Drawing;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Internal;

[assembly: ExtensionApplication(typeof(AeccSHPImportExportApp.AeccSHPImportExportApplication))]
[assembly: CommandClass(typeof(AeccSHPImportExportApp.Commands.AeccSHPImportExportApp))]

namespace AeccSHPImportExportApp
{
    #region Commands
    
    /// <summary>
    /// Include the IExtensionApplication in the command class file so that it gets loaded automatically when the command class gets loaded.
    /// The interface requires that we implement the Initialize() and Terminate() functions.
    /// </summary>
    public class AeccSHPImportExportApplication : IExtensionApplication
    {
        #region Private Fields

        /// <summary>
        /// Badge image built on the first AddCursorBadge call and reused after that.
        /// RemoveCursorBadge passes this same instance when it removes the badge, so it stays null
        /// until a badge has been shown.
        /// </summary>
        private static Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32 _cursorBadgeImg;
        /// <summary>
        /// True while property set tooltips are on. The PointMonitor and ToolTipOpened handlers
        /// stay attached while this flag or _shouldShowCursorBadge is true.
        /// </summary>
        private static bool _shouldShowToolTipsOn = false;
        /// <summary>
        /// True while file links are on. It also turns on Ctrl+click handling, the Ctrl+click hint
        /// line in tooltips and the cursor badge.
        /// </summary>
        private static bool _shouldShowCursorBadge = false;
        /// <summary>
        /// Created and registered by PropertySetFileLinksOn, then removed and set back to null by
        /// PropertySetFileLinksOff, so it is non-null only while file links are on.
        /// </summary>
        private static MyMessageFilter _ctrlClickFilter;

        #endregion
        #region Properties

        /// <summary>
        /// Object picked by the latest point monitor event for the next tooltip. Null means there
        /// is nothing to show. ProcessObject resets it on every event, and
        /// ComponentManager_ToolTipOpened clears it after filling a tooltip.
        /// </summary>
        private static ObjectId _toolTipObjectId { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Reads a PropertySetDWGInfo from the XML file the user picks and adds each definition
        /// whose name is not yet in the drawing's property set definition dictionary. An existing
        /// definition with the same name is left as it is. Cancelling the dialog returns before the
        /// database is touched. Any exception, including a malformed file, is logged under
        /// "ImportPS" and not rethrown, and definitions already added in the transaction are not
        /// committed.
        /// </summary>
        public static void ImportPropertySetFromXML()
        {
            // The database is captured before the dialog opens, so the definitions go into the
            // drawing that was active when the command started.
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            try
            {
                PropertySetDWGInfo psDWGInfo = new PropertySetDWGInfo();
                using (OpenFileDialog openDWG = new OpenFileDialog()
                {
                    Title = Properties.Resources.Open_Property_Set_Information_File,
                    Filter = Properties.Resources.XML_files_xmlxmlAll_files_,
                })
                {
                    // The same settings key is passed to SaveInitialDirectory once a file is
                    // chosen, so the dialog can start in the folder of the last file picked.
                    openDWG.GetInitialDirectoryAndApply(CommandSettings.InitialDirectoryImportPropertySetFromXMLKey);
                    if (openDWG.ShowDialog() == DialogResult.OK)
                    {
                        XmlSerializer psSerializer = new XmlSerializer(typeof(PropertySetDWGInfo));
                        openDWG.SaveInitialDirectory(CommandSettings.InitialDirectoryImportPropertySetFromXMLKey, Path.GetDirectoryName(openDWG.FileName));
                        using (StreamReader reader = new StreamReader(openDWG.FileName))
                        {
                            psDWGInfo = psSerializer.Deserialize(reader) as PropertySetDWGInfo;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (DictionaryPropertySetDefinitions propDefDict = new DictionaryPropertySetDefinitions(db))
                    {
                        foreach (PropertySetDwgDefinitionInfo psDef in psDWGInfo.PropSetInfo)
                        {
                            if (!propDefDict.Has(psDef.Name, tr))
                            {
                                using (Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition propertySetDef = new Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition())
                                {
                                    // The definition's data is filled in before the definition is
                                    // added to the dictionary. AddNewlyCreatedDBObject then hands
                                    // the new object to the transaction, so Commit saves it
                                    // together with the dictionary entry.
                                    psDef.AssignDataToPropertySetDefinition(propertySetDef);
                                    propDefDict.AddNewRecord(psDef.Name, propertySetDef);
                                    tr.AddNewlyCreatedDBObject(propertySetDef, true);
                                }
                            }
                        }
                    }
                    // This is the only commit. An exception before this point leaves the
                    // transaction uncommitted, so a partial import is not saved.
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage("Application", ex.Message, "");
                Logger.WriteLog("ImportPS");
            }
        }

        /// <summary>
        /// Erases each entity in objIds unless its layer is locked. Entities on locked layers are
        /// counted and reported once after the commit. A failure on one id, such as an id that is
        /// not an entity, is written to the command line and the loop goes on. A null list returns
        /// without any message. Example: five ids with three on locked layers erases two and
        /// reports 3.
        /// </summary>
        public static void EraseExistingData(List<ObjectId> objIds)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            int lockedLayersFound = 0;

            try
            {
                using (
                    Autodesk.AutoCAD.DatabaseServices.Transaction tr = 
                        Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // This check is inside the using block, so the transaction is disposed without
                    // a commit and nothing changes.
                    if (objIds == null)
                        return;

                    foreach (ObjectId id in objIds)
                    {
                        try
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity existingEnt = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            // The layer's lock is checked first because AutoCAD refuses to erase
                            // an entity on a locked layer. Such entities are counted here instead
                            // of failing inside the try.
                            var ltr = existingEnt.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                            if (!ltr.IsLocked)
                            {
                                // The entity was opened for read. UpgradeOpen switches it to write
                                // only for entities that are really erased.
                                existingEnt.UpgradeOpen();
                                existingEnt.Erase();
                            }
                            else
                            {
                                lockedLayersFound++;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ed.WriteMessage("\n" + Resources.Unable_to_delete_existing_object_ + ex.Message);
                        }
                    }
                    // A single commit after the loop saves all erasures together.
                    tr.Commit();
                }

                if (lockedLayersFound > 0)
                {
                    ed.WriteMessage("\n" + Resources._0_entities_are_on_a_locked_layers, lockedLayersFound);
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\n" + Resources.Error_ + ex.Message);
            }


        }

        /// <summary>
        /// Builds a map from the lower-cased SHP file name to the ids of the objects tagged with
        /// it. The name is read from SHPFileNameKey in each object's application extension
        /// dictionary. COGO points, AutoCAD points, feature lines and polylines are scanned, and
        /// objects without a name are left out. The transaction is only read from and is disposed
        /// without Commit. Example: points tagged "Roads.shp" and "ROADS.SHP" both go under
        /// "roads.shp".
        /// </summary>
        public static Dictionary<string, List<ObjectId>> GetExistingObjectIdsBySHPFile()
        {
            var objIdsBySHPFile = new Dictionary<string, List<ObjectId>>();
            using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // points
                var civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                foreach (var ptId in civilDoc.GetAllPointIds())
                {
                    var ptEnt = ptId.GetObject(OpenMode.ForRead) as CogoPoint;
                    var ptEntDict = ExtensionDictionaryTools.GetApplicationExtensionDictionary(ptEnt, tr);
                    // The "" default for a missing key makes AddObjIdToDict skip the object.
                    var existFileName = ptEntDict.ReadValue(tr, CommandSettings.SHPFileNameKey, "");
                    AddObjIdToDict(objIdsBySHPFile, ptId, existFileName);
                }
                foreach (var ptId in civilDoc.GetAllDBPointIds())
                {
                    var ptEnt = ptId.GetObject(OpenMode.ForRead) as DBPoint;
                    var ptEntDict = ExtensionDictionaryTools.GetApplicationExtensionDictionary(ptEnt, tr);
                    var existFileName = ptEntDict.ReadValue(tr, CommandSettings.SHPFileNameKey, "");
                    AddObjIdToDict(objIdsBySHPFile, ptId, existFileName);
                }

                // any type of line
                foreach (var lineId in civilDoc.GetAllFeatureLineObjIds())
                {
                    var lineEnt = lineId.GetObject(OpenMode.ForRead) as FeatureLine;
                    var lineEntDict = ExtensionDictionaryTools.GetApplicationExtensionDictionary(lineEnt, tr);
                    var existFileName = lineEntDict.ReadValue(tr, CommandSettings.SHPFileNameKey, "");
                    AddObjIdToDict(objIdsBySHPFile, lineId, existFileName);
                }

                foreach (var lineId in civilDoc.GetAllPolylineIds())
                {
                    var lineEnt = lineId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Curve;
                    var lineEntDict = ExtensionDictionaryTools.GetApplicationExtensionDictionary(lineEnt, tr);
                    var existFileName = lineEntDict.ReadValue(tr, CommandSettings.SHPFileNameKey, "");
                    AddObjIdToDict(objIdsBySHPFile, lineId, existFileName);
                }
            }
            return objIdsBySHPFile;
        }

        /// <summary>
        /// The key is lower-cased, so names that differ only in case share one list. The first id
        /// for a name creates the list, and later ids are appended. Example: "Parcels.SHP" and then
        /// "parcels.shp" give one key, "parcels.shp", holding two ids. Empty or null names are
        /// ignored.
        /// </summary>
        private static void AddObjIdToDict(Dictionary<string, List<ObjectId>> objIdsBySHPFile, ObjectId ptObjId, string existFileName)
        {
            if (!string.IsNullOrEmpty(existFileName))
            {
                if (objIdsBySHPFile.TryGetValue(existFileName.ToLower(), out var objIds))
                {
                    objIds.Add(ptObjId);
                    return;
                }
                objIds = new List<ObjectId> { ptObjId };
                objIdsBySHPFile.Add(existFileName.ToLower(), objIds);
            }
        }

        #endregion
        #region IExtensionApplication Members
        
        //this is called when the netload command is used.
        public void Initialize()
        {
            // Only document events are subscribed at load. The point monitor and tooltip handlers
            // are attached later, when a toolbar function turns tooltips or file links on.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
        }

        private static void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // A count of 1 means the window being destroyed is the last one, so the palette is
            // reset with an empty document name.
            if (Autodesk.AutoCAD.ApplicationServices.Application.DocumentWindowCollection.Count == 1)
            {
                UI.SHPImportPaletteSetItem.UpdateInstance("");

            }
        }

        private static void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            // Subscriptions belong to the active document's editor. They are moved off before it
            // deactivates and re-added in DocumentActivated while tooltips or file links are on.
            if (_shouldShowToolTipsOn || _shouldShowCursorBadge)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor -= Editor_PointMonitor;
                // Removing with a new delegate works because delegates for the same static method
                // compare equal, so it matches the one added earlier.
                Autodesk.Windows.ComponentManager.ToolTipOpened -= new EventHandler(ComponentManager_ToolTipOpened);
            }
        }

        /// <summary>
        /// Points the palette at the newly active document's name. A null document clears the
        /// palette.
        /// </summary>
        private static void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {            
            if (e.Document != null)
            {
                UI.SHPImportPaletteSetItem.UpdateInstance(e.Document.Name);
                // The handlers are re-attached to the newly active document while tooltips or
                // file links are on.
                if (_shouldShowToolTipsOn || _shouldShowCursorBadge)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor += Editor_PointMonitor;
                    Autodesk.Windows.ComponentManager.ToolTipOpened += new EventHandler(ComponentManager_ToolTipOpened);
                }

            }
            else
            {
                UI.SHPImportPaletteSetItem.UpdateInstance("");
            }
        }

        //this will be called when AutoCAD is closed or the netload function is used to unload the the assembly. If either of these two things happen 
        // any open transactions are unreachable and will cause a fatal error with access violation.

        public void Terminate()
        {
            // Handlers are detached from whichever document is active at unload. With no active
            // document, neither handler is detached.
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.Editor.PointMonitor -= Editor_PointMonitor;
                Autodesk.Windows.ComponentManager.ToolTipOpened -= new EventHandler(ComponentManager_ToolTipOpened);

            }
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Runs on each cursor update while tooltips or file links are on. The badge is cleared
        /// when there is no input context or a command is running. If Ctrl and a left click were
        /// both recorded since the last event, the links of the objects under the cursor are opened
        /// and both flags are cleared. ProcessObject then picks the object for the next tooltip.
        /// </summary>
        private static void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            if (e.Context == null)
            {
                RemoveCursorBadge();
                return;
            }

            //if command is not activate use this to get rid of the cursor badge.
            if ((short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDACTIVE") != 0)
            {
                RemoveCursorBadge();
                return;
            }

            if (_ctrlClickFilter !=null && _ctrlClickFilter.UserPressedCtrl == true && _ctrlClickFilter.UserPressedLeftMouseButton == true)
            {
                //open file here
                ShowFileLinks(e);
                // Both flags are cleared so one Ctrl+click opens the links only once.
                _ctrlClickFilter.UserPressedCtrl = false;
                _ctrlClickFilter.UserPressedLeftMouseButton = false;
             }
            // After the Ctrl branch this only matters for a click made without Ctrl. Clearing it
            // stops a later Ctrl press alone from reusing the old click.
            if (_ctrlClickFilter != null && _ctrlClickFilter.UserPressedLeftMouseButton == true)
            {
                _ctrlClickFilter.UserPressedLeftMouseButton = false;
            }

            ProcessObject(sender, e);


        }

        /// <summary>
        /// For each object under the cursor, builds a FileLinks from its property set values and
        /// the path of the external reference that holds it. A single valid link is opened
        /// directly. Several links, or one link that is not valid, are shown in a modal window.
        /// Objects without links do nothing. Errors are written through C3DRUtilities and not
        /// rethrown.
        /// </summary>
        private static void ShowFileLinks(PointMonitorEventArgs e)
        {
            try
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The document is locked because this runs from a point monitor event, outside a
                // command.
                using (doc.LockDocument())
                {
                    var ed = doc.Editor;
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        ObjectIdCollection objIds = GetPickedObjectIds(e);
                        if (objIds != null)
                        {
                            foreach (ObjectId id in objIds)
                            {
                                string xref = FindXrefContainer(doc, ed, tr, id);
                                FileLinks fl = new FileLinks(GetPropSetInfo(id), xref);
                                fl.XRefPath = xref;
                                if (fl.FileLinksFound.Count != 0)
                                {
                                    if (fl.FileLinksFound.Count == 1 && fl.FileLinksFound[0].IsValid)
                                    {
                                        //we know this one exists, so just open it right away
                                        fl.FileLinksFound[0].OpenFile();
                                    }
                                    else
                                    {
                                        WindowUtility.ShowModalWindow(new FileLinksWindow(fl));
                                    }

                                }
                            }
                        }
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("ShowFileLinks", ex.Message);
            }
        }

        /// <summary>
        /// Returns the path of the resolved external reference whose database holds the object, or
        /// "" for objects that live in the host drawing. The path is also echoed to the command
        /// line.
        /// </summary>
        private static string FindXrefContainer(Autodesk.AutoCAD.ApplicationServices.Document doc, Editor ed, Autodesk.AutoCAD.DatabaseServices.Transaction tr, ObjectId oId)
        {
            tr.GetObject(oId, OpenMode.ForRead);
            var xrefGraph = doc.Database.GetHostDwgXrefGraph(true);
            Autodesk.AutoCAD.DatabaseServices.GraphNode rootNode = xrefGraph.RootNode;
            // Only direct children of the root are searched. The path of the resolved external
            // reference whose database holds the object is returned, or "" if none is found.
            for (int i = 0; i < rootNode.NumOut; i++)
            {
                XrefGraphNode xrefChild = rootNode.Out(i) as XrefGraphNode;
                // An object picked inside an external reference belongs to that reference's
                // database. Comparing databases therefore finds the child that owns it, while host
                // objects match no child.
                if (xrefChild.XrefStatus == XrefStatus.Resolved && xrefChild.Database == oId.Database)
                {
                    BlockTableRecord btr = tr.GetObject(xrefChild.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                    if (btr.IsFromExternalReference == true)
                    {
                        ed.WriteMessage("\n" + Resources.Xref_path_name_ + btr.PathName);
                        return btr.PathName;
                    }
                    
                }
            }

            return "";
        }

        /// <summary>
        /// Clears the tooltip object, then returns early when RollOverTips is not "1" or when the
        /// point came from the keyboard. Otherwise it scans the picked objects in order and stores
        /// the first one that has property set data. The badge is added only when file links are on
        /// and one of that object's values holds a file reference.
        /// </summary>
        private static void ProcessObject(object sender, PointMonitorEventArgs e)
        {
            _toolTipObjectId = ObjectId.Null;

            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("RollOverTips").ToString() != "1")
            {
                return;
            }
            // Points typed at the keyboard do not come from hovering, so no tooltip work is done
            // for them.
            if ((e.Context.History & PointMonitorFlags.FromKeyboard) == PointMonitorFlags.FromKeyboard)
            {
                return;
            }
            ObjectIdCollection objIds = GetPickedObjectIds(e);
            if (objIds == null)
            {
                RemoveCursorBadge();
                return;
            }
            if (objIds != null)
            {
                foreach (ObjectId id in objIds)
                {
                    Dictionary<string, List<SHPAttribute>> dictSHP = GetPropSetInfo(id);
                    if (dictSHP.Count > 0)
                    {
                        _toolTipObjectId = id;
                        if (HasReferences(dictSHP))
                        {
                            if (_shouldShowCursorBadge)
                            {
                                AddCursorBadge();
                            }
                        }
                        // The loop stops at the first object with property set data, even if a
                        // later object under the cursor has file links.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every id along each picked path. For a nested pick this includes the containing
        /// references as well as the entity, and each id is kept if it is valid and not erased.
        /// Returns null when nothing is under the cursor, which callers treat as no object. It can
        /// also return an empty collection when every id was filtered out.
        /// </summary>
        private static ObjectIdCollection GetPickedObjectIds(PointMonitorEventArgs e)
        {
            FullSubentityPath[] paths = e.Context.GetPickedEntities();
            if (paths == null || paths.Length == 0)
            {
                return null;
            }
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ObjectIdCollection Ids = new ObjectIdCollection();
            foreach (FullSubentityPath fsep in paths)
            {
                foreach (ObjectId id in fsep.GetObjectIds())
                {
                    if (id.IsValid && !id.IsErased)
                    {
                        Ids.Add(id);
                    }
                }
            }
            return Ids;
        }


        /// <summary>
        /// Fills the WPF tooltip that opens for the recorded object: an optional Ctrl+click hint,
        /// the entity summary, then each property set name with its values. It runs only when an
        /// object was recorded, RollOverTips is "1" and tooltips are on, and senders that are not a
        /// WPF ToolTip are ignored. The id is cleared afterwards, so the next tooltip needs a new
        /// point monitor pick.
        /// </summary>
        public static void ComponentManager_ToolTipOpened(object sender, EventArgs e)
        {
            if (_toolTipObjectId != ObjectId.Null)
            {
                if (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("RollOverTips").ToString() == "1" && _shouldShowToolTipsOn)
                {
                    System.Windows.Controls.ToolTip tt = sender as System.Windows.Controls.ToolTip;
                    if (tt != null)
                    {
                        Dictionary<string, List<SHPAttribute>> dictSHP = GetPropSetInfo(_toolTipObjectId);
                        if (dictSHP == null)
                        {
                            return;
                        }
                        PropertySetToolTipDisplay ucToolTip = new PropertySetToolTipDisplay();

                        // With no property sets and file links on, the code goes on. HasReferences
                        // is false for an empty map, so the tooltip shows only the entity summary
                        // and the property set heading.
                        if (dictSHP.Count == 0)
                        {
                            if (!_shouldShowCursorBadge)
                            {
                                //Only if no property sets are found, and file links are turned off.
                                return;
                            }
                            //else we have properties and maybe file links, continue on...
                        }

                        if (_shouldShowCursorBadge)
                        {
                            if (HasReferences(dictSHP))
                            {
                                AddLineToMemberToolTip(ucToolTip, Resources.CTRL__click_to_open_links, "", false, true);
                            }
                        }

                        AddEntityInformation(ucToolTip, _toolTipObjectId);

                        foreach (KeyValuePair<string, List<SHPAttribute>> kv in dictSHP)
                        {
                            //Propset Name
                            AddLineToMemberToolTip(ucToolTip, "\n" + kv.Key, "", true, true);
                           
                            foreach (SHPAttribute shp in kv.Value)
                            {
                                if (shp.AttributeValue != null)
                                {
                                    // Values that are not strings are always shown. Strings are
                                    // shown only when they are not empty. For example, a value of
                                    // 0 is listed, but "" is skipped.
                                    if (!(shp.AttributeValue is string) || !string.IsNullOrEmpty(shp.AttributeValue.ToString()))
                                    {
                                        //Property names and Values
                                        AddLineToMemberToolTip(ucToolTip, shp.AttributeName, shp.AttributeValue.ToString(), false, false);
                                    }
                                }
                            }
                            tt.Content = ucToolTip.Content;
                        }

                        _toolTipObjectId = ObjectId.Null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a bold heading for the object type and its details. COGO points get number, style,
        /// description, coordinates formatted with the drawing's precision, and layer. Feature
        /// lines get name, style and layer. Other entities get a point, 3D polyline or polyline
        /// label with color, layer and linetype. The type is matched by its full runtime type name,
        /// so subclasses fall to the default branch.
        /// </summary>
        private static void AddEntityInformation(PropertySetToolTipDisplay memberToolTip, ObjectId _toolTipObjectId)
        {
            string layerName = "";

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(_toolTipObjectId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                if (ent != null)
                {
                    //Get layer Name
                    layerName = ent.Layer;

                    //Get type of entity
                    switch (ent.GetType().ToString())
                    {
                        case "Autodesk.Civil.DatabaseServices.CogoPoint":
                            {
                                AddLineToMemberToolTip(memberToolTip, Resources.Cogo_Point, "", true, true);
                                CogoPoint cgPt = ent as CogoPoint;
                                if (cgPt != null)
                                {
                                    var civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                                    var coordSettings = civilDoc.Settings.DrawingSettings.AmbientSettings.Coordinate;
                                    var elevSettings = civilDoc.Settings.DrawingSettings.AmbientSettings.Elevation;
                                    var xyPrecision = coordSettings.Precision.Value;
                                    var zPrecision = elevSettings.Precision.Value;
                                    // The doubled braces produce literal braces. With a coordinate
                                    // precision of 3 the format becomes "{0:F3}", and an easting
                                    // of 1234.5 shows as "1234.500".
                                    var xyFormat = $"{{0:F{xyPrecision}}}";
                                    var zFormat = $"{{0:F{zPrecision}}}";
                                    AddLineToMemberToolTip(memberToolTip, Resources.Number, cgPt.PointNumber.ToString(), false, true);
                                    if (cgPt.StyleId != ObjectId.Null)
                                    {
                                        var ptStyle = tr.GetObject(cgPt.StyleId, OpenMode.ForRead) as PointStyle;

                                        if (ptStyle != null)
                                        {
                                            AddLineToMemberToolTip(memberToolTip, Resources.Style, ptStyle.Name, false, true);
                                        }
                                    }
                                    
                                    AddLineToMemberToolTip(memberToolTip, Resources.Description, cgPt.FullDescription.ToString(), false, true);
                                    AddLineToMemberToolTip(memberToolTip, Resources.Easting, string.Format(xyFormat, cgPt.Easting), false, true);
                                    AddLineToMemberToolTip(memberToolTip, Resources.Northing, string.Format(xyFormat, cgPt.Northing), false, true);
                                    AddLineToMemberToolTip(memberToolTip, Resources.Elevation, string.Format(zFormat, cgPt.Elevation), false, true);
                                    AddLineToMemberToolTip(memberToolTip, Resources.Layer, layerName, false, true);
                                }
                            }
                            break;
                        case "Autodesk.Civil.DatabaseServices.FeatureLine":
                            {
                                //Get Feature name, Style, Layer
                                AddLineToMemberToolTip(memberToolTip, Resources.Feature_Line_, "", true, true);
                                Autodesk.Civil.DatabaseServices.Feature flCogo = ent as Feature;
                                if (flCogo != null)
                                {
                                    AddLineToMemberToolTip(memberToolTip, Resources.Name, flCogo.Name, false, true);
                                    var lineStyle = tr.GetObject(flCogo.StyleId, OpenMode.ForRead) as FeatureLineStyle;
                                    if (lineStyle != null)
                                    {
                                        AddLineToMemberToolTip(memberToolTip, Resources.Style,  lineStyle.Name, false, true);
                                    }

                                    AddLineToMemberToolTip(memberToolTip, Resources.Layer, layerName, false, true);
                                }

                                break;
                            }
                        default:
                            {
                                // Any type other than DBPoint or Polyline3d is labeled Polyline
                                // here. That includes every entity that reached this default
                                // branch.
                                switch (ent.GetType().ToString())
                                {
                                    case "Autodesk.AutoCAD.DatabaseServices.DBPoint":
                                        AddLineToMemberToolTip(memberToolTip, Resources.Point_, "", true, true);
                                        break;
                                    case "Autodesk.AutoCAD.DatabaseServices.Polyline3d":
                                        AddLineToMemberToolTip(memberToolTip, Resources._3D_Polyline, "", true, true);
                                        break;
                                    default:
                                        AddLineToMemberToolTip(memberToolTip, Resources.Polyline, "", true, true);
                                        break;
                                }

                                AddLineToMemberToolTip(memberToolTip, Resources.Color, ent.Color.ToString(), false, true);
                                AddLineToMemberToolTip(memberToolTip, Resources.Layer, layerName, false, true);
                                AddLineToMemberToolTip(memberToolTip, Resources.Linetype, ent.Linetype, false, true);
                                break;
                            }
                    }
                }
                tr.Commit();
            }
            // This heading is added after the entity details for every type, including when the
            // entity could not be read.
            AddLineToMemberToolTip(memberToolTip, "\n" + Resources.Property_Set_Information, "", true, true);
        }

        private static object BlendTooltips(object tt1, object tt2)
        {
            return tt1;
        }

        private static void AddTextBlockToMemberToolTip(PropertySetToolTipDisplay memberToolTip, TextBlock txtBlkPropSetName, int iCol = 1)
        {
            memberToolTip.StackPanelName.Children.Add(txtBlkPropSetName);
        }

        /// <summary>
        /// Each call appends one grid row, with the name in column 0 and the value in column 1. The
        /// row index is the row count after the add, so the third call writes to row 2. When span
        /// is set, the name block covers both columns, which lets headings with an empty value fill
        /// the row.
        /// </summary>
        private static void AddLineToMemberToolTip(PropertySetToolTipDisplay memberToolTip, string propName, string PropValue, bool bold, bool span)
        {
            var rd = new RowDefinition();
            memberToolTip.gd.RowDefinitions.Add(rd);
            var rdSelector = memberToolTip.gd.RowDefinitions.Count - 1;
            var txtBlk = new TextBlock { Text = propName };
            if (bold)
                txtBlk.FontWeight = FontWeights.Bold;
            if (span)
                Grid.SetColumnSpan(txtBlk, 2);
            txtBlk.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(txtBlk, rdSelector);
            Grid.SetColumn(txtBlk, 0);
            var txtBlkValue = new TextBlock();
            txtBlkValue.Text = PropValue;
            txtBlkValue.TextWrapping = TextWrapping.Wrap;
            txtBlkValue.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(txtBlkValue, rdSelector);
            Grid.SetColumn(txtBlkValue, 1);
            memberToolTip.gd.Children.Add(txtBlk);
            memberToolTip.gd.Children.Add(txtBlkValue);
        }
        #region File Links functions
        /// <summary>
        /// Returns true as soon as any attribute of any property set holds a value
        /// FileLink.HasReference accepts. An empty map returns false.
        /// </summary>
        private static bool HasReferences(Dictionary<string, List<SHPAttribute>> propSetInfo)
        {
            foreach (KeyValuePair<string, List<SHPAttribute>> kv in propSetInfo)
            {
                foreach (SHPAttribute shp in kv.Value)
                {
                    if (FileLink.HasReference(shp.AttributeValue))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Reads the object's property sets through PropertySetTools.GetProperties. A null id
        /// returns null. Returning from inside the using block disposes the transaction without
        /// committing it, which is enough for reading.
        /// </summary>
        private static Dictionary<string, List<SHPAttribute>> GetPropSetInfo(ObjectId objId)
        {
            if (objId == ObjectId.Null)
                return null;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.DBObject dbo = tr.GetObject(objId, OpenMode.ForRead);
                if (dbo != null)
                {
                    return PropertySetTools.GetProperties(dbo);
                }
                tr.Commit();
            }
            return null;
        }

        /// <summary>
        /// Does nothing while file links are off. On first use it draws an 85 by 85 bitmap (magenta
        /// background with three small filled circles), converts it to an AcGi image and caches it.
        /// Each call then adds the cached image as a supplemental cursor image.
        /// </summary>
        public static void AddCursorBadge()
        {
            if (!_shouldShowCursorBadge)
                return;

            if (_cursorBadgeImg == null)
            {
                using (var bmp = new System.Drawing.Bitmap(85, 85))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.Clear(System.Drawing.Color.Magenta);

                        g.FillEllipse(System.Drawing.Brushes.Yellow, 5, 5, 6, 6);
                        g.FillEllipse(System.Drawing.Brushes.LightBlue, 15, 15, 4, 4);
                        g.FillEllipse(System.Drawing.Brushes.Orange, 25, 25, 2, 2);

                    }
                    _cursorBadgeImg = Autodesk.AutoCAD.Internal.Utils.ConvertBitmapToAcGiImageBGRA32(bmp);
                }
            }
            var tmpCbu = new CursorBadgeUtilities();
            tmpCbu.AddSupplementalCursorImage(_cursorBadgeImg, 1);
        }

        /// <summary>
        /// Removes the badge only if a supplemental image is present and the badge image was ever
        /// built.
        /// </summary>
        public static void RemoveCursorBadge()
        {
            CursorBadgeUtilities cbu = new CursorBadgeUtilities();
            if (cbu.HasSupplementalCursorImage() && _cursorBadgeImg != null)
            {
                cbu.RemoveSupplementalCursorImage(_cursorBadgeImg);
            }
        }

        #region File Links Buttons
        //the key hook is only needed to get the control button when hovering over the drawing
        public class MyMessageFilter : System.Windows.Forms.IMessageFilter
        {
            /// <summary>
            /// Win32 message ids for key down, key up and left mouse button down.
            /// </summary>
            public const int WM_KEYDOWN = 0x100;
            public const int WM_KEYUP = 0x101;
            public const int WM_LBUTTONDOWN = 0x0201;
            
            public bool UserPressedCtrl = false;
            public bool UserPressedLeftMouseButton = false;
            /// <summary>
            /// Sees messages on the WinForms message loop and records Ctrl down and up and left
            /// button presses in the public flags, which Editor_PointMonitor reads and clears.
            /// Every branch returns false, so messages still reach their normal handlers.
            /// </summary>
            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                if (m.Msg == AeccSHPImportExportApplication.MyMessageFilter.WM_KEYDOWN)
                {
                    // WParam carries the virtual key code. Masking with Keys.KeyCode drops
                    // modifier bits, so pressing Ctrl yields Keys.ControlKey.
                    Keys keyCode = (Keys)(int)m.WParam & Keys.KeyCode;
                    if ((m.Msg == AeccSHPImportExportApplication.MyMessageFilter.WM_KEYDOWN) && (keyCode == Keys.ControlKey))
                    {
                        UserPressedCtrl = true;

                    }
                    // Key down returns here, so the checks below only see other messages.
                    return false;
                }
                if (m.Msg == AeccSHPImportExportApplication.MyMessageFilter.WM_KEYUP)
                {
                    Keys keyCode = (Keys)(int)m.WParam & Keys.KeyCode;
                    if ((m.Msg == AeccSHPImportExportApplication.MyMessageFilter.WM_KEYUP) && (keyCode == Keys.ControlKey))
                    {
                        UserPressedCtrl = false;

                    }
                }
                else if (m.Msg == AeccSHPImportExportApplication.MyMessageFilter.WM_LBUTTONDOWN)
                {
                    UserPressedLeftMouseButton = true;

                }
                return false;
            }
        }

        private static void RemoveMessageFilter()
        {
            if (_ctrlClickFilter != null)
            {
                // Unregisters the filter so the application stops passing it messages. The caller
                // then sets the field to null.
                System.Windows.Forms.Application.RemoveMessageFilter(_ctrlClickFilter);
            }
        }

        #endregion
        #endregion
        #region Public Functions for toolbar

        /// <summary>
        /// Turns tooltips on. The handlers are attached only when file links are off, because
        /// otherwise PropertySetFileLinksOn already attached them and both features share one
        /// subscription.
        /// </summary>
        public static void PropertySetToolTipsOn()
        {
            _shouldShowToolTipsOn = true;
           
            if (!_shouldShowCursorBadge)
            {   //don't do anything if this is false, as previous function handled it
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor += Editor_PointMonitor;
                Autodesk.Windows.ComponentManager.ToolTipOpened += new EventHandler(ComponentManager_ToolTipOpened);
            }
        }

        /// <summary>
        /// Turns tooltips off. The handlers are detached only when file links are also off, since
        /// file links still need the point monitor.
        /// </summary>
        public static void PropertySetToolTipsOff()
        {
            _shouldShowToolTipsOn = false;
            
            if (!_shouldShowCursorBadge)
            {
                var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                ed.TurnForcedPickOn();

                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor -= Editor_PointMonitor;
                Autodesk.Windows.ComponentManager.ToolTipOpened -= new EventHandler(ComponentManager_ToolTipOpened);
            }
            
        }
        /// <summary>
        /// Turns file links on. The message filter is created and registered only once, and the
        /// handlers are attached only when tooltips are off.
        /// </summary>
        public static void PropertySetFileLinksOn()
        {
            _shouldShowCursorBadge = true;
            if (_ctrlClickFilter == null)
            {
                _ctrlClickFilter = new MyMessageFilter();
                System.Windows.Forms.Application.AddMessageFilter(_ctrlClickFilter);
            }
            if (!_shouldShowToolTipsOn)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor += Editor_PointMonitor;
                Autodesk.Windows.ComponentManager.ToolTipOpened += new EventHandler(ComponentManager_ToolTipOpened);

            }
        }
        /// <summary>
        /// Turns file links off. The message filter is removed and cleared so Ctrl+click stops, and
        /// the shared handlers are detached only when tooltips are also off.
        /// </summary>
        public static void PropertySetFileLinksOff()
        {
            _shouldShowCursorBadge = false;
            RemoveMessageFilter();
            _ctrlClickFilter=null;
            if (!_shouldShowToolTipsOn)
            {  //dont do anything if the previous function handled it and turned off ctrl
                var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                ed.TurnForcedPickOn();

                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PointMonitor -= Editor_PointMonitor;
                Autodesk.Windows.ComponentManager.ToolTipOpened -= new EventHandler(ComponentManager_ToolTipOpened);
            }
        }
        #endregion
    }
    #endregion
}
