/*
 * Holds the state behind a boundary-trim dialog: option flags for how the boundary is chosen,
 * which side to trim and what to keep, plus the chosen boundary and the curves to trim. Each
 * command hands control to the drawing editor through StartUserInteraction on BoundaryTrimWindow,
 * so that window must be set before any command runs. Picking or drawing a boundary replaces
 * BoundaryDef, and the old boundary is erased only if the user drew it. Selecting curves fills
 * ObjIdsToTrim and TrimObjCount, and choosing layers afterwards narrows that list. Small data
 * classes at the end carry crossing points for each object and feature-line point data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.Trim;

public class BoundaryTrimModel : BaseViewModel
{
    /// <summary>
    /// The defaults pick an existing boundary automatically, trim outside it, keep property set
    /// data and delete objects that cannot be trimmed. AllLayerNames is read once here from the
    /// working database and nothing in this class refreshes it.
    /// </summary>
    public BoundaryTrimModel() : base(null)
    {
        ErrorMessage = "";
        // The constructor only starts each option pair as opposites, and nothing in this class
        // keeps a pair exclusive after that.
        IsSelectBoundary = true;
        IsDefineBoundary = false;
        IsSelectAutomatically = true;
        IsSelectManually = false;
        IsTrimInsideBoundary = false;
        IsTrimOutsideBoundary = true;
        ShouldRetainPropertySetData = true;
        ShouldDeleteNontrimmableObjects = true;
        LayerNames = "*";
        AllLayerNames = HostApplicationServices.WorkingDatabase.GetLayerItems();
        ObjIdsToTrim = new ObservableCollection<ObjectId>();
        TrimObjCount = 0;
    }

    private bool _isSelectBoundary;
    public bool IsSelectBoundary
    {
        get => _isSelectBoundary;
        set => SetProperty(ref _isSelectBoundary, value);
    }
    
    private bool _isDefineBoundary;
    public bool IsDefineBoundary
    {
        get => _isDefineBoundary;
        set => SetProperty(ref _isDefineBoundary, value);
    }
    
    private bool _isSelectAutomatically;
    public bool IsSelectAutomatically
    {
        get => _isSelectAutomatically;
        set => SetProperty(ref _isSelectAutomatically, value);
    }
    
    private bool _isSelectManually;
    public bool IsSelectManually
    {
        get => _isSelectManually;
        set => SetProperty(ref _isSelectManually, value);
    }
    
    private bool _isTrimInsideBoundary;
    public bool IsTrimInsideBoundary
    {
        get => _isTrimInsideBoundary;
        set => SetProperty(ref _isTrimInsideBoundary, value);
    }
    
    private bool _isTrimOutsideBoundary;
    public bool IsTrimOutsideBoundary
    {
        get => _isTrimOutsideBoundary;
        set => SetProperty(ref _isTrimOutsideBoundary, value);
    }
    
    private bool _isFilterOnLayer;
    public bool IsFilterOnLayer
    {
        get => _isFilterOnLayer;
        set => SetProperty(ref _isFilterOnLayer, value);
    }
    
    private string _layerNames;
    public string LayerNames
    {
        get => _layerNames;
        set => SetProperty(ref _layerNames, value);
    }
    
    private string _errorMessage;
    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }
    
    private bool _shouldRetainPropertySetData;
    public bool ShouldRetainPropertySetData
    {
        get => _shouldRetainPropertySetData;
        set => SetProperty(ref _shouldRetainPropertySetData, value);
    }
    
    private bool _shouldDeleteNontrimmableObjects;
    public bool ShouldDeleteNontrimmableObjects
    {
        get => _shouldDeleteNontrimmableObjects;
        set => SetProperty(ref _shouldDeleteNontrimmableObjects, value);
    }

    /// <summary>
    /// Passed to StartUserInteraction by every command, so it must be assigned before any command
    /// runs.
    /// </summary>
    public BoundaryTrimWindow BoundaryTrimWindow { get; set; }
    /// <summary>
    /// Null until a boundary is first picked or drawn.
    /// </summary>
    public BoundaryDefinition BoundaryDef { get; set; }
    /// <summary>
    /// Commands replace this collection rather than changing it, and replacing it raises no change
    /// notification. TrimObjCount is set alongside it and does notify.
    /// </summary>
    public ObservableCollection<ObjectId> ObjIdsToTrim { get; set; }

    private int _trimObjCount;
    public int TrimObjCount
    {
        get => _trimObjCount;
        set => SetProperty(ref _trimObjCount, value);
    }
    
    public List<LayerItem> AllLayerNames { get; set; }

    /// <summary>
    /// Each command is created on first access and reused afterwards.
    /// </summary>
    private RelayCommand _SelectBoundary;
    public ICommand SelectBoundary
    {
        get
        {
            if(_SelectBoundary == null) { 
                _SelectBoundary = new RelayCommand(param => { OnSelectBoundary(); });
            }
            return _SelectBoundary;
        }
    }
    public void OnSelectBoundary()
    {
        try
        {
            ErrorMessage = "";
            // The using scope gives the drawing editor input for picking and returns it to the
            // window when disposed.
            using (var active = Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(BoundaryTrimWindow))
            if (SHPTrim.GetBoundaryObjectId(out ObjectId objId))
            {
                // The old boundary is cleared only after a new one is picked, so a cancelled pick
                // keeps the previous definition.
                DeletePreviousBoundaryDefinition();
                BoundaryDef = new BoundaryDefinition
                {
                    BoundaryObjId = objId,
                    IsUserDefined = false
                };
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnSelectBoundary", ex.Message);
        }
    }

    public void DeletePreviousBoundaryDefinition()
    {
        if (BoundaryDef == null) 
            return;
        
        // A picked boundary is an existing drawing object and is left alone. Only a jig-drawn one
        // is erased, and it is opened even if it sits on a locked layer.
        if (BoundaryDef.IsUserDefined && 
            BoundaryDef.BoundaryObjId != ObjectId.Null)
        {
            Entity ent = BoundaryDef.BoundaryObjId.GetObject(OpenMode.ForWrite, false, true) as Entity;
            ent.Erase();
        }
    }

    private RelayCommand _defineBoundary;
    public ICommand DefineBoundary
    {
        get
        {
            if (_defineBoundary == null)
            {
                _defineBoundary = new RelayCommand(param => { OnDefineBoundary(); });
            }
            return _defineBoundary;
        }
    }
    public void OnDefineBoundary()
    {
        try
        {
            using (var active = Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(BoundaryTrimWindow))
            {
                // Unlike picking, this deletes the previous user-drawn boundary before the jig
                // runs, so cancelling still removes it. BoundaryDef then holds whatever id the jig
                // returns.
                DeletePreviousBoundaryDefinition();
                ErrorMessage = "";
                BoundaryDef = new BoundaryDefinition
                {
                    BoundaryObjId = Jigs.BulgePolyJig.RunBulgePolyJig(),
                    IsUserDefined = true
                };
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnDefineBoundary", ex.Message);
        }
    }

    private RelayCommand _selectObjsToTrim;
    public ICommand SelectObjsToTrim
    {
        get
        {
            if (_selectObjsToTrim == null)
            {
                _selectObjsToTrim = new RelayCommand(param => { OnSelectObjsToTrim(); });
            }
            return _selectObjsToTrim;
        }
    }
    public void OnSelectObjsToTrim()
    {
        try
        {
            ErrorMessage = "";
            // The filter is built from every layer in AllLayerNames, not from LayerNames, so layer
            // narrowing happens later in OnSelectLayers.
            List<TypedValue> filterList = SHPTrim.GetCurveTypedValues(AllLayerNames);
            List<ObjectId> objIdsToTrim;
            using (var active = Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(BoundaryTrimWindow))
            {
                SHPTrim.GetCurves($"\n{Properties.Resources.Select_Feature_Lines_Polylines_lines_or_3D_Polylines_}", $"\n{Properties.Resources.Select_entities_to_remove_}", 
                    filterList, out objIdsToTrim);
            }
            // A new selection replaces the earlier one entirely. If GetCurves throws, this
            // assignment is skipped and the old selection stays.
            ObjIdsToTrim = new ObservableCollection<ObjectId>(objIdsToTrim);
            TrimObjCount = ObjIdsToTrim.Count;
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnSelectObjsToTrim", ex.Message);
        }
    }

    private RelayCommand _selectLayers;
    public ICommand SelectLayers
    {
        get
        {
            if (_selectLayers == null)
            {
                _selectLayers = new RelayCommand(param => { OnSelectLayers(); });
            }
            return _selectLayers;
        }
    }
    public void OnSelectLayers()
    {
        try
        {
            ErrorMessage = "";
            // Filtering runs only when the layer dialog returns true. Cancelling leaves the
            // selection unchanged.
            if (WindowUtility.ShowModalWindow(new SelectLayersWindow(this)))
            {
                // Each selected entity is kept only if its layer name exactly matches a name in
                // the list. For example, with five selected ids of which two lie on ROADS, and
                // LayerNames resolving to ROADS alone, two ids remain and TrimObjCount becomes 2.
                // Objects dropped here come back only by selecting again.
                List<string> lyrNames = LayerItem.GetLayerNames(LayerNames);
                ObjIdsToTrim = new ObservableCollection<ObjectId>(
                    ObjIdsToTrim.Where(objId => 
                        lyrNames.Contains(((objId.GetObject(OpenMode.ForRead) as Entity)!).Layer)).ToList());
                
                TrimObjCount = ObjIdsToTrim.Count();
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnSelectLayers", ex.Message);
        }
    }
}

/// <summary>
/// The parameter, position and point type of one point on a feature line.
/// </summary>
public class FeatureLinePointData
{
    public double Param { get; set; }
    public Autodesk.AutoCAD.Geometry.Point3d Point { get; set; }
    public Autodesk.Civil.FeatureLinePointType PointType { get; set; }
}

/// <summary>
/// One object to trim together with the points where it crosses the boundary. The list starts
/// empty.
/// </summary>
public class SelectedTrimPoint
{
    public ObjectId ObjIdToTrim { get; set; }
    public List<TrimIntersectionPoint> CrossingPoints { get; set; }

    public SelectedTrimPoint()
    {
        CrossingPoints = [];
    }
}

public class SelectedTrimPointHolder
{
    public List<SelectedTrimPoint> SelectedTrimPoints { get; }

    public SelectedTrimPointHolder()
    {
        SelectedTrimPoints = [];
    }

    /// <summary>
    /// Scans the list in order and returns the first entry whose ObjIdToTrim matches, so a
    /// duplicate entry is never reached. With no match it returns false and sets selectedTrimPt to
    /// null.
    /// </summary>
    public bool TryGet(ObjectId objIdToGet, out SelectedTrimPoint selectedTrimPt)
    {
        selectedTrimPt = SelectedTrimPoints.Where(p => p.ObjIdToTrim == objIdToGet).FirstOrDefault();
        return selectedTrimPt != null;
    }
}
