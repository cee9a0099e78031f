/*
 * Backs the palette node that holds every import event of a drawing. Its zoom, pan and select
 * commands pool the object ids of all events in SHPImportEventsCollection and pass them to the
 * active editor under a document lock. The refresh command asks the parent drawing info to reload
 * its feature lines, then its points, then the import event list. Any exception is reported
 * through WriteErrorMessage instead of reaching the UI.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Palette;
public class SHPImportEvents : BaseViewModel
{
    /// <summary>
    /// Null when the parent given to the base class is not an SHPDwgInfo.
    /// </summary>
    public SHPDwgInfo? ParentDwgInfo => _parent as SHPDwgInfo;

    RelayCommand? _zoomTo;
    RelayCommand? _panTo;
    RelayCommand? _select;
    RelayCommand? _onRefresh;
    /// <summary>
    /// The constructor does not assign this collection, so it must be set before GetAllObjectIds or
    /// any command that uses it runs.
    /// </summary>
    public ObservableCollection<SHPImportEvent> SHPImportEventsCollection { get; set; }
    /// <summary>
    /// Concatenates each event's ids in collection order and keeps duplicates; an empty collection
    /// gives an empty list.
    /// </summary>
    public List<ObjectId> GetAllObjectIds()
    {
        List<ObjectId> ObjectIds = [];

        foreach (var importEvent in SHPImportEventsCollection)
        {
            ObjectIds.AddRange(importEvent.GetAllObjectIds());
        }
        return ObjectIds;
    }

    public SHPImportEvents(SHPDwgInfo parent) : base(parent)
    {
    }

    public ICommand ZoomTo
    {
        get
        {
            // The command is built on first access and reused after that; its parameter is
            // ignored.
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
            // The lock is held until the method returns, so the editor call runs while the
            // document is locked.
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
            // SetImpliedSelection takes an array, so the pooled list is copied to one;
            // FlushGraphics then updates the screen so the new selection shows.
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
            // The transaction is disposed without Commit, so anything it holds is rolled back when
            // the method exits.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            using DocumentLock docLock = acDoc.LockDocument();
            using Transaction acTrans = acDoc.TransactionManager.StartTransaction();

            SHPDwgInfo? shpDwgInfo = ParentDwgInfo;
            // Order matters here: feature lines, then points, then the import events are reloaded
            // from the parent.
            shpDwgInfo.RefreshFeatureLines();
            shpDwgInfo.RefreshPoints();

            shpDwgInfo.LoadShpImportEvents();
        }
        catch (Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
        }
    }
}
