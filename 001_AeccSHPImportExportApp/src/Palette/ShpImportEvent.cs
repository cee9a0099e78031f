/*
 * Represents one import event in the palette: a named, dated group of SHP files, each holding
 * feature lines and points. Its object-id helpers pool feature-line ids and point ids across all
 * files, and the zoom, pan and select commands act on those ids. Rename and move-to-event write
 * the new event name through each file's ProcessImportEventNameChange inside a transaction that is
 * committed. Delete erases the points and feature lines on unlocked layers and then calls
 * OnRefresh. That rebuilds this event from the drawing and removes it from the parent's list once
 * no files remain.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI.Palettes;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using static System.Environment;

namespace AeccSHPImportExportApp.Palette;

public class SHPImportEvent : BaseViewModel
{
    /// <summary>
    /// Backing fields for the notifying properties below; each setter raises a change notice even
    /// when the value has not changed.
    /// </summary>
    DateTime _importDate;
    string _importEventName;
    bool _needsRefreshing;

    RelayCommand? _zoomTo;
    RelayCommand? _panTo;
    RelayCommand? _select;
    RelayCommand? _onRefresh;
    RelayCommand? _renameEvent;
    RelayCommand? _deleteImportEvent;
    RelayCommand? _moveToEvent;

    /// <summary>
    /// Null when the parent is not an SHPImportEvents; OnRefresh and OnRenameEvent read through it.
    /// </summary>
    public SHPImportEvents? ParentImportEvents => _parent as SHPImportEvents;
    public DateTime ImportDate
    {
        get => _importDate;
        set
        {
            _importDate = value;
            NotifyPropertyChanged(nameof(ImportDate));
        }
    }
    public string ImportEventName 
    { 
        get => _importEventName;
        set
        {
            _importEventName = value;
            NotifyPropertyChanged(nameof(ImportEventName));
        }
    }
    public bool NeedsRefreshing
    {
        get => _needsRefreshing;
        set
        {
            _needsRefreshing = value;
            NotifyPropertyChanged(nameof(NeedsRefreshing));
        }
    }
    /// <summary>
    /// The SHP files grouped under this event; it starts empty and OnRefresh refills it through the
    /// parent drawing info.
    /// </summary>
    public ObservableCollection<SHPFile> SSHPFiles { get; set; }

    public SHPImportEvent(SHPImportEvents parent) : base(parent)
    {
        SSHPFiles = [];
        NeedsRefreshing = false;
    }

    /// <summary>
    /// Feature-line ids come first, then point ids, with duplicates kept.
    /// </summary>
    public List<ObjectId> GetAllObjectIds()
    {
        List<ObjectId> ObjectIds = [];
        ObjectIds.AddRange(GetFeatureLineObjectIds());
        ObjectIds.AddRange(GetPointObjectIds());

        return ObjectIds;
    }
    public List<ObjectId> GetFeatureLineObjectIds()
    {
        List<ObjectId> ObjectIds = [];

        foreach (var file in SSHPFiles)
        {
            ObjectIds.AddRange(file.SHPFeatureLines.GetAllObjectIds());
        }
        return ObjectIds;
    }

    public List<ObjectId> GetPointObjectIds()
    {
        List<ObjectId> ObjectIds = [];

        foreach (var file in SSHPFiles)
        {
            ObjectIds.AddRange(file.SHPPoints.GetAllObjectIds());
        }
        return ObjectIds;
    }

    public ICommand ZoomTo
    {
        get
        {
            // Built once on first access and then reused; the command parameter is ignored.
            _zoomTo ??= new RelayCommand(param =>
                    {
                        OnZoomTo();
                    }
                );
            return _zoomTo;
        }
    }
    void OnZoomTo()
    {
        try
        {
            using DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            // Only the ids of this event's files are zoomed to, unlike the parent's command, which
            // covers every event.
            Application.DocumentManager.MdiActiveDocument.Editor.ZoomToObjIds(GetAllObjectIds());
        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnZoomTo", ex.Message);
        }

    }
    public ICommand PanTo
    {
        get
        {
            _panTo ??= new RelayCommand(param =>
                    {
                        OnPanTo();
                    }
                );
            return _panTo;
        }
    }
    void OnPanTo()
    {
        try
        {
            using DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            Application.DocumentManager.MdiActiveDocument.Editor.PanToObjectIds(GetAllObjectIds());
        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnPanTo", ex.Message);
        }

    }
    public ICommand Select
    {
        get
        {
            _select ??= new RelayCommand(param =>
                    {
                        OnSelect();
                    }
                );
            return _select;
        }
    }
    void OnSelect()
    {
        try
        {
            using DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            // Copied to an array for SetImpliedSelection, then FlushGraphics redraws so the
            // selection shows at once.
            Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(GetAllObjectIds().ToArray());
            Utils.FlushGraphics();
        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnSelect", ex.Message);
        }
    }
    public ICommand RefreshObject
    {
        get
        {
            _onRefresh ??= new RelayCommand(param =>
                    {
                        OnRefresh();
                    }
                );
            return _onRefresh;
        }
    }
    public void OnRefresh()
    {
        try
        {
            // The lock and transaction stay open through the reload; the transaction is never
            // committed, so it is rolled back on dispose.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            using DocumentLock docLock = acDoc.LockDocument();
            using Transaction acTrans = acDoc.TransactionManager.StartTransaction();

            SHPDwgInfo? shpDwgInfo = ParentImportEvents.ParentDwgInfo;
            shpDwgInfo.RefreshFeatureLines();
            shpDwgInfo.RefreshPoints();
            // This event object is refilled in place by name, and its files then become the data
            // grid's items.
            shpDwgInfo.LoadShpImportEvent(ImportEventName, this);
            shpDwgInfo.DataGridShpFileItems = SSHPFiles;
            // An event with no files left, for example after every entity was deleted, is dropped
            // from the parent's collection.
            if (SSHPFiles.Count() == 0)
            {
                (_parent as SHPImportEvents).SHPImportEventsCollection.Remove(this);
            }
        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
        }
    }
    public ICommand RenameEvent
    {
        get
        {
            _renameEvent ??= new RelayCommand(param =>
            {
                OnRenameEvent();
            }
            );
            return _renameEvent;
        }
    }
    public void OnRenameEvent()
    {
        // The log is cleared before the rename starts.
        Logger.ResetLog();
        Document acDoc = Application.DocumentManager.MdiActiveDocument;
        try
        {
            using DocumentLock docLock = acDoc.LockDocument();

            // The names of all events, including this one, are passed to the naming window.
            var items = ParentImportEvents.SHPImportEventsCollection.Select(p => p.ImportEventName).ToList();

            string oldName = ImportEventName;
            // An empty current name falls back to the default from the resources as the window's
            // starting text.
            if (string.IsNullOrEmpty(oldName)) oldName = Properties.Resources.Import_Event_Name;
            NewNameWindow namingWindow = new(items, oldName, Properties.Resources.Import_event_name_);
            namingWindow.ShowModalWindow();
            if (namingWindow.DialogResult.Value)
            {
                string newName = namingWindow.NewName;
                // The property is set before the drawing is updated; if a file update throws, the
                // transaction is not committed and the error is written, but this name stays
                // changed.
                ImportEventName = newName;

                using Transaction acTrans = acDoc.TransactionManager.StartTransaction();
                foreach (var file in SSHPFiles)
                {
                    file.ProcessImportEventNameChange(newName);
                }
                acTrans.Commit();
            }
        }
        catch (Exception ex)
        {
            acDoc.Editor.WriteMessage("\n" + Properties.Resources.Error_renaming_event + ex.Message);
        }
    }
    public ICommand DeleteImportEvent
    {
        get
        {
            _deleteImportEvent ??= new RelayCommand(param =>
            {
                OnDeleteImportEvent();
            }
            );
            return _deleteImportEvent;
        }
    }
    public void OnDeleteImportEvent()
    {
        // Nothing runs unless the user answers Yes.
        if (MessageBox.Show(Properties.Resources.Are_you_sure_you_want_to_delete_the_import_event +
            NewLine + NewLine +
            Properties.Resources.All_associated_data_will_be_deleted, Properties.Resources.Autodesk_Civil_3D, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
        {
            Logger.ResetLog();
            // Counts the entities skipped because their layer is locked.
            int locked = 0;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                using DocumentLock docLock = acDoc.LockDocument();
                using Transaction acTrans = acDoc.TransactionManager.StartTransaction();
                {
                    foreach (var file in SSHPFiles)
                    {
                        var points = file.SHPPoints.Points;
                        // For each file, points are processed first and then feature lines.
                        foreach (var point in points)
                        {
                            // Each entity has its own try block, so one failure is logged and the
                            // loop goes on with the rest.
                            try
                            {
                                if (point.ObjId.IsValid)
                                {
                                    if (!point.ObjId.IsErased)
                                    {
                                        // Opened for read so the layer can be checked; the entity
                                        // is upgraded to write only when it is actually erased.
                                        Entity? entity = point.ObjId.GetObject(OpenMode.ForRead) as Entity;

                                        // A locked layer blocks the erase, so such entities are
                                        // counted instead of erased.
                                        LayerTableRecord? ltr = acTrans.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                        if (!ltr.IsLocked)
                                        {
                                            entity.UpgradeOpen();
                                            entity.Erase();
                                        }
                                        else
                                        {
                                            locked++;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                C3DRUtilities.WriteErrorMessage("OnDeleteImportEvent1", ex.Message);
                            }
                        }
                        foreach (var featureLine in file.SHPFeatureLines.SHPFeatureLinesCollection)
                        {
                            try
                            {
                                if (featureLine.ObjId.IsValid)
                                {
                                    if (!featureLine.ObjId.IsErased)
                                    {
                                        Entity? entity = featureLine.ObjId.GetObject(OpenMode.ForRead) as Entity;

                                        LayerTableRecord? ltr = acTrans.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                        if (!ltr.IsLocked)
                                        {
                                            entity.UpgradeOpen();
                                            entity.Erase();
                                        }
                                        else
                                        {
                                            locked++;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                C3DRUtilities.WriteErrorMessage("OnOnDeleteImportEvent2", ex.Message);
                            }
                        }

                    }
                    // A single commit covers every erase across all files; an exception outside
                    // the per-entity blocks skips it, and nothing is erased.
                    acTrans.Commit();
                }
            }
            catch (Exception ex)
            {
                acDoc.Editor.WriteMessage("\n" + Properties.Resources.Error_deleting_import_event + ex.Message);
            }

            if (locked > 0)
            {
                // The count is passed as a format argument; three entities on locked layers would
                // put 3 into the message.
                acDoc.Editor.WriteMessage("\n" + Properties.Resources.Import_event_had_0_entities_on_locked_layers, locked);
            }

            // Runs after the lock and transaction are released, even when deletion failed, so the
            // tree matches the drawing and an emptied event is removed.
            OnRefresh();

        }

    }

    public ICommand MoveToEvent
    {
        get
        {
            _moveToEvent ??= new RelayCommand(param =>
            {
                OnMoveToEvent();
            }
            );
            return _moveToEvent;
        }
    }

    /// <summary>
    /// Sorts the sibling events by IsSelected: selected events are the sources and the rest are the
    /// targets, with the first target as the default. With A selected and B and C not, the sources
    /// are [A] and the targets [B, C], defaulting to B. If every event is selected, all of them
    /// become targets and the first is the default. An empty collection makes the index at 0 throw,
    /// which is caught and logged.
    /// </summary>
    public void OnMoveToEvent()
    {
        try
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            MoveToImportEventModel moveToImportEventModel = new();

            SHPImportEvents? importEvents = _parent as SHPImportEvents;
            foreach (var importEvent in importEvents.SHPImportEventsCollection)
            {
                if (!importEvent.IsSelected)
                {
                    moveToImportEventModel.ImportEventsTo.Add(importEvent);
                }
                else
                {
                    moveToImportEventModel.ImportEventsFrom.Add(importEvent);
                }
            }
            if (moveToImportEventModel.ImportEventsTo.Any())
            {
                moveToImportEventModel.CurrentImportEventTo = moveToImportEventModel.ImportEventsTo[0];
            }
            else
            {
                moveToImportEventModel.ImportEventsTo.AddRange(importEvents.SHPImportEventsCollection);
                moveToImportEventModel.CurrentImportEventTo = moveToImportEventModel.ImportEventsTo[0];
            }

            MoveToImportEventWindow moveToImportEventWindow = new(moveToImportEventModel);

            // Changes are written only when the window returns true; cancelling leaves everything
            // as it was.
            if (moveToImportEventWindow.ShowModalWindow() == true)
            {
                using DocumentLock docLock = acDoc.LockDocument();

                using Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
                {
                    foreach (SHPImportEvent importEvent in moveToImportEventModel.ImportEventsFrom)
                    {
                        foreach (SHPFile file in importEvent.SSHPFiles)
                        {
                            // Each file of each source event takes the chosen target's name, which
                            // merges it into that event.
                            file.ProcessImportEventNameChange(moveToImportEventModel.CurrentImportEventTo.ImportEventName);
                        }
                    }
                    acTrans.Commit();
                }
                (importEvents._parent as SHPDwgInfo).OnRefresh();
                // Change notices for these two names are raised on this event object.
                NotifyPropertyChanged("TreeViewChildren");
                NotifyPropertyChanged("SHPImportEvents");

            }


        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnMoveToEvent", ex.Message);

        }
    }

    /// <summary>
    /// Returns false as soon as any file has exactly this name (case-sensitive), and true when none
    /// does or there are no files.
    /// </summary>
    public bool HasFileName(string fileName)
    {
        foreach (var file in SSHPFiles)
        {
            if (file.SHPFileName == fileName) return false;
        }
        return true;
    }
    /// <summary>
    /// Displays the event's name wherever the object is shown as text.
    /// </summary>
    public override string ToString() => ImportEventName;

}
