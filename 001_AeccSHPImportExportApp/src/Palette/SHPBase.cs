/*
 * Base view model for one imported shapefile entity in the drawing, carrying its source shapefile
 * location, import event name, style, layer, object id and dates, and raising change notifications
 * for bound views. Its zoom, pan and select commands act on this entity together with whichever
 * siblings are marked selected in its parent SHPFeatureLines or SHPPoints collection. The
 * move-to-event command groups that same selection into a MoveToImportEventModel and shows the
 * dialog. It then rewrites each entity's import event property inside one transaction and
 * refreshes the owning SHPDwgInfo, found by walking up the parent chain. Every command catches
 * exceptions and reports them through C3DRUtilities.WriteErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AeccSHPImportExportApp.Creators;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.UI.Palettes;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;
using AeccSHPImportExportApp.Properties;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

namespace AeccSHPImportExportApp.Palette
{
    public class SHPBase: BaseViewModel
    {
        
        #region Model properties
        /// <summary>
        /// The file name is one half of SHPPathAndFile, so setting it also notifies that composite
        /// property.
        /// </summary>
        private string? _shpFileName;
        public string? SHPFileName
        {
            get => _shpFileName;
            set
            {
                _shpFileName = value;
                NotifyPropertyChanged(nameof(SHPFileName));
                NotifyPropertyChanged(nameof(SHPPathAndFile));
            }
        }

        private string? _importEventName;
        public string? ImportEventName
        {
            get => _importEventName;
            set
            {
                _importEventName = value;
                NotifyPropertyChanged(nameof(ImportEventName));
            }
        }

        /// <summary>
        /// The composite SHPPathAndFile is built from this field as well, so a path change notifies
        /// it too.
        /// </summary>
        private string? _shpFilePath;
        public string? SHPFilePath
        {
            get => _shpFilePath;
            set
            {
                _shpFilePath = value;
                NotifyPropertyChanged(nameof(SHPFilePath));
                NotifyPropertyChanged(nameof(SHPPathAndFile));
            }
        }

        
        private string? _name;
        public string? Name
        {
            get => _name;
            set { _name = value; }
        }

        private string? _styleName;
        public string? StyleName
        {
            get => _styleName;
            set
            {
                _styleName = value;
                NotifyPropertyChanged(nameof(StyleName));
            }
        }
        
        private string? _layerName;
        public string? LayerName
        {
            get => _layerName;
            set
            {
                _layerName = value;
                NotifyPropertyChanged(nameof(LayerName));
            }
        }
        

        private ObjectId _objId;
        public ObjectId ObjId
        {
            get => _objId;
            set { _objId = value; }
        }

        private DateTime _importDate;

        public DateTime ImportDate
        {
            get => _importDate;
            set
            {
                _importDate = value;
                NotifyPropertyChanged(nameof(ImportDate));
            }
        }

        private DateTime _shpFileDate;
        public DateTime SHPFileDate
        {
            get => _shpFileDate;
            set
            {
                _shpFileDate = value;
                NotifyPropertyChanged(nameof(SHPFileDate));
            }
        }
        
        /// <summary>
        /// The parent is passed to BaseViewModel and read back through _parent; the selection and
        /// lookup methods below branch on whether it is an SHPFeatureLines or SHPPoints collection.
        /// </summary>
        public SHPBase(BaseViewModel? parent) : base(parent)
        {
        }
        
        /// <summary>
        /// Joins directory and file name with a backslash, and the getter also normalizes the
        /// stored fields, turning nulls into empty strings and forward slashes into backslashes.
        /// Example: path C:/data and name roads.shp give C:\data\roads.shp, while both null give a
        /// lone backslash.
        /// </summary>
        public string? SHPPathAndFile
        {
            get
            {
                if (_shpFilePath == null)
                {
                    _shpFilePath = "";
                }
                if (_shpFileName == null)
                {
                    _shpFileName = "";
                }
                // The normalized path is written back into the field, so SHPFilePath also returns
                // backslashes once this getter has run.
                _shpFilePath = _shpFilePath.Replace("/","\\");
                return _shpFilePath + "\\" + _shpFileName;
            }
            set
            {
                // Splits the full path with System.IO.Path, so C:\data\roads.shp stores roads.shp
                // and C:\data; a root such as C:\ gives a null directory, which the getter later
                // turns into an empty string.
                _shpFileName = Path.GetFileName(value);
                _shpFilePath = Path.GetDirectoryName(value);
                NotifyPropertyChanged(nameof(SHPPathAndFile));
                NotifyPropertyChanged(nameof(SHPFileName));
                NotifyPropertyChanged(nameof(SHPFilePath));
                
            }
        }

        /// <summary>
        /// Returns the ids of every selected sibling in the parent collection, then appends this
        /// entity's own id last; if this entity is itself selected its id appears twice. With any
        /// other parent type only the own id is returned.
        /// </summary>
        public List<ObjectId> GetAllObjectIds()
        {
            List<ObjectId> ids = new();
            if (_parent is SHPFeatureLines)
            {
                IEnumerable<ObjectId> selectedIds = (_parent as SHPFeatureLines).SHPFeatureLinesCollection.Where(f => f.IsSelected).Select(f => f.ObjId);
                ids.AddRange(selectedIds);
            }
            else if (_parent is SHPPoints)
            {
                IEnumerable<ObjectId> selectedIds = (_parent as SHPPoints).Points.Where(f => f.IsSelected).Select(f => f.ObjId);
                ids.AddRange(selectedIds);
            }
            ids.Add(ObjId);
            return ids;
        }
        /// <summary>
        /// Same walk as GetAllObjectIds but returns the view models, with this entity first and a
        /// selected entity again listed twice. OnMoveToEvent uses the result both for grouping and
        /// for the final rewrite.
        /// </summary>
        public List<SHPBase> GetAllSelectedObjects()
        {
            List<SHPBase> selectedObjects = new();
            selectedObjects.Add(this);
            if (_parent is SHPFeatureLines)
            {
                IEnumerable<SHPFeatureLine> selectedFeatureLines = (_parent as SHPFeatureLines).SHPFeatureLinesCollection.Where(f => f.IsSelected);
                selectedObjects.AddRange(selectedFeatureLines);
            }
            else if (_parent is SHPPoints)
            {
                IEnumerable<SHPPoint> selectedPoints = (_parent as SHPPoints).Points.Where(f => f.IsSelected);
                selectedObjects.AddRange(selectedPoints);
            }
            return selectedObjects;
        }
        #endregion //Model properties
        
        #region Actions
        
        /// <summary>
        /// Commands are created on first access and cached, so a binding always receives the same
        /// RelayCommand instance.
        /// </summary>
        private RelayCommand? _zoomTo;
        public ICommand ZoomTo
        {
            get
            {
                return _zoomTo ??= new RelayCommand (param => OnZoomTo());
            }
        }

        /// <summary>
        /// The command runs from a UI binding rather than inside an AutoCAD command, so the active
        /// document is locked around the zoom. The using declaration releases the lock when the try
        /// block ends.
        /// </summary>
        private void OnZoomTo()
        {
            try
            {
                using DocumentLock lock1 = Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
                Core.Application.DocumentManager.MdiActiveDocument.Editor.ZoomToObjIds(GetAllObjectIds());
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnZoomTo", ex.Message);
            }
        }
        
        private RelayCommand? _panTo;
        public ICommand PanTo
        {
            get
            {
                return _panTo ??= new RelayCommand (param => OnPanTo());
            }
        }
        /// <summary>
        /// Same locking pattern as OnZoomTo, but pans to the collected ids instead of zooming.
        /// </summary>
        private void OnPanTo()
        {
            try
            {
                using DocumentLock lock1 = Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
                Core.Application.DocumentManager.MdiActiveDocument.Editor.PanToObjectIds(GetAllObjectIds());
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnPanTo", ex.Message);
            }
        }
        
        private RelayCommand? _select;
        public ICommand Select
        {
            get
            {
                return _select ??= new RelayCommand (param => OnSelect());
            }
        }

        /// <summary>
        /// Makes this entity and its selected siblings the editor's implied (pickfirst) selection,
        /// then flushes graphics so the highlighting shows at once.
        /// </summary>
        private void OnSelect()
        {
            try
            {
                using DocumentLock docLock = Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
                List<ObjectId> objIds = GetAllObjectIds().ToList();
                Core.Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(objIds.ToArray());
                Utils.FlushGraphics();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnSelect", ex.Message);
            }
        }
        
        private RelayCommand? _moveToEvent;
        public ICommand MoveToEvent
        {
            get
            {
                return _moveToEvent ??= new RelayCommand (param => OnMoveToEvent());
            }
        }

        /// <summary>
        /// Builds the source side of the dialog from the current selection and offers the drawing's
        /// existing import events as destinations. On confirmation it renames the import event of
        /// every selected entity.
        /// </summary>
        public void OnMoveToEvent()
        {
            try
            {
                Document doc = Core.Application.DocumentManager.MdiActiveDocument;
                MoveToImportEventModel moveToImportEventModel = new MoveToImportEventModel();
                List<SHPBase> sel = GetAllSelectedObjects();
                var everythingElse = new List<string>();
                List<string> importEventNamesFrom = new List<string>();
                // Each distinct import event name is handled once: the first entity carrying it
                // creates a parentless SHPImportEvent, and all selected entities with that name
                // are grouped by shapefile name into SHPFile nodes. Example: A (E1, f1), B (E1,
                // f2), C (E2, f1) give E1 with files f1 [A] and f2 [B], and E2 with f1 [C].
                foreach (var selObj in sel)
                {
                    if (!importEventNamesFrom.Contains(selObj.ImportEventName))
                    {
                        importEventNamesFrom.Add(selObj.ImportEventName);
                        SHPImportEvent newImportEvent = new SHPImportEvent(null);
                        newImportEvent.ImportEventName = selObj.ImportEventName;
                        moveToImportEventModel.ImportEventsFrom.Add(newImportEvent);
                        foreach (var sfFile in sel.Where(s =>s.ImportEventName == selObj.ImportEventName).GroupBy(s =>s.SHPFileName).Select(d => d))
                        {
                            SHPFile newFile = new SHPFile(newImportEvent); 
                            newFile.SHPFileName = sfFile.Key;
                            newImportEvent.SSHPFiles.Add(newFile);
                            // The parent type of the entity that opened the group decides whether
                            // the whole group goes into the feature-line list or the point list.
                            if (selObj._parent is SHPFeatureLines)
                            {
                                foreach (var fl in sfFile)
                                {
                                    newFile.SHPFeatureLines.SHPFeatureLinesCollection.Add(fl as SHPFeatureLine);
                                }
                            }
                            else
                            {
                                foreach (var pt in sfFile)
                                {
                                    newFile.SHPPoints.Points.Add(pt as SHPPoint);
                                }
                            }
                        }
                    }
                }
                // Destinations come from the drawing's import events found through GetSHPDwgInfo;
                // if that returns null the loop throws and the catch below logs it.
                SHPDwgInfo dwgInfo = GetSHPDwgInfo();
                foreach (var ie in dwgInfo.ImportEvents.SHPImportEventsCollection)
                {
                    if (!everythingElse.Contains(ie.ImportEventName))
                    {
                        moveToImportEventModel.ImportEventsTo.Add(ie);
                    }
                }

                if (!moveToImportEventModel.ImportEventsTo.Any())
                {
                    moveToImportEventModel.ImportEventsTo.AddRange(dwgInfo.ImportEvents.SHPImportEventsCollection);
                }

                // The first destination is preselected so the dialog opens with a target already
                // chosen.
                if (moveToImportEventModel.ImportEventsTo.Any())
                {
                    moveToImportEventModel.CurrentImportEventTo = moveToImportEventModel.ImportEventsTo[0];
                }
                // Nothing in the drawing changes unless the modal window reports success.
                bool result = WindowUtility.ShowModalWindow(new MoveToImportEventWindow(moveToImportEventModel));
                if (result)
                {
                    // All renames share one transaction on the working database under a document
                    // lock, and the commit runs only after every selected entity has been
                    // processed.
                    using (DocumentLock docLock = doc.LockDocument())
                    {
                        using (var trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            foreach (var bse in sel)
                            {
                                bse.ProcessImportEventNameChange(moveToImportEventModel.CurrentImportEventTo.ImportEventName);
                            }
                            trans.Commit();
                        }

                        // After the commit the drawing info reloads, and the notifications tell
                        // bound views to re-read the tree and event lists.
                        dwgInfo.OnRefresh();
                        NotifyPropertyChanged("TreeViewChildren");
                        NotifyPropertyChanged("SHPImportEvents");
                    }
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnMoveToEvent", ex.Message);
            }
        }

        /// <summary>
        /// Writes the new event name to the property set, and only then updates the in-memory
        /// value. Invalid or erased objects are skipped, and must run
        /// inside an open transaction.
        /// </summary>
        public void ProcessImportEventNameChange(string newName)
        {
            // Errors, including a failed property set write, are logged and not rethrown, so the
            // caller's loop and transaction carry on with the remaining entities.
            try
            {
                if (ObjId.IsValid)
                {
                    if (!ObjId.IsErased)
                    {
                        // Opens for write, not opening erased objects but forcing the open on a
                        // locked layer, so entities on locked layers can still be relabeled.
                        DBObject featureLine = ObjId.GetObject(OpenMode.ForWrite, false, true);
                        //Update the property set using Api calls
                        PropertySetTools.SetValuesFromPropertySetByName(PropertySetTools.ShapeFileInformationPropertySetName, PropertySetTools.ImportEventNamePropertyName,
                            featureLine, newName, Autodesk.Aec.PropertyData.DataType.Text);
                        ImportEventName = newName;
                    }
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("ProcessImportEventNameChange", ex.Message);
            }
        }
        
        /// <summary>
        /// Finds the owning drawing info by walking up the parent chain: five levels when the
        /// parent collection sits under an SHPFile, otherwise two. The ancestors in between are not
        /// inspected, and the final as cast yields null when the ancestor at that depth is not an
        /// SHPDwgInfo.
        /// </summary>
        public SHPDwgInfo GetSHPDwgInfo()
        {
            if (_parent is SHPFeatureLines)
            {
                if ((_parent as SHPFeatureLines)._parent is SHPFile)
                {
                    return _parent._parent._parent._parent._parent as SHPDwgInfo;
                }
                else
                {
                    return _parent._parent as SHPDwgInfo;
                }
            }
            else
            {
                // Any parent that is not an SHPFeatureLines collection is treated as an SHPPoints
                // collection here.
                if ((_parent as SHPPoints)._parent is SHPFile)
                {
                    return _parent._parent._parent._parent._parent as SHPDwgInfo;
                }
                else
                {
                    return _parent._parent as SHPDwgInfo;
                }
            }
        }
        #endregion //Actions
    }
}
