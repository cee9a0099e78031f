/*
 * Builds a per-drawing view model for a palette that lists Civil 3D feature lines and points
 * imported from shapefiles, the import events and source files they came from, and the queries
 * saved in the drawing. GetInstance keeps one instance per upper-cased drawing file name. Building
 * or refreshing an instance reads the active document inside a document lock and a transaction,
 * then regroups the loaded feature lines and points first by import event and then by source
 * shapefile path. Visibility properties choose which data grid is shown, and commands zoom, pan or
 * select every listed object in the editor. SHPFeatureLine holds one curve's display values as
 * strings and re-reads them from the drawing on refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Utilities;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace AeccSHPImportExportApp.Palette;
#nullable disable

public class SHPDwgInfo : BaseViewModel
{
    /// <summary>
    /// Static cache shared by every instance, keyed by upper-cased drawing file name; GetInstance
    /// creates it on first use and adds entries.
    /// </summary>
    public static Dictionary<string, SHPDwgInfo> DwgInfoDict { get; set; }
    private string _drawingName;
    private string _drawingPath;
    private bool _featureLineNeedsRefreshing;
    private bool _pointsNeedsRefreshing;
    private bool _fileEventsNeedsRefreshing;
    private bool _queriesNeedsRefreshing;
    private System.Windows.Visibility _showDataGridFeatureLines;
    private System.Windows.Visibility _showDataGridPoints;
    private System.Windows.Visibility _showDataGridEvents;
    private System.Windows.Visibility _showDataGridQueries;
    private System.Windows.Visibility _showDataGridSHPFiles;

    private RelayCommand _zoomTo;
    private RelayCommand _panTo;
    private RelayCommand _select;
    private RelayCommand _onRefresh;

    public string DrawingName
    {
        get => _drawingName;
        set
        {
            _drawingName = value; NotifyPropertyChanged(nameof(DrawingName));
        }
    }

    public string DrawingPath
    {
        get => _drawingPath;
        set
        {
            _drawingPath = value; NotifyPropertyChanged(nameof(DrawingPath));
        }
    }
    /// <summary>
    /// A new CompositeCollection is built on each read, with the four objects added as items in the
    /// order events, feature lines, points, queries. Raising change notification for this property
    /// after those properties are replaced is what makes a bound tree pick up the new objects.
    /// </summary>
    public IList TreeViewChildren
    {
        get
        {
            var compositeCollection = new System.Windows.Data.CompositeCollection()
            {
                ImportEvents,
                SHPFeatureLines,
                SHPPoints,
                QueryDwgInfs
            };
            return compositeCollection;
        }
    }

    /// <summary>
    /// GetDwgInfo replaces these objects on every load, except ImportEvents, which is created once
    /// and afterwards only has its collection cleared and refilled.
    /// </summary>
    public SHPImportEvents ImportEvents { get; set; }
    public SHPFeatureLines SHPFeatureLines { get; set; }
    public SHPPoints SHPPoints { get; set; }
    public QueryDwgInfos QueryDwgInfs { get; set; }
    public QueryDwgObjects QueryDwgObjs { get; set; }

    public bool FeatureLineNeedsRefreshing
    {
        get => _featureLineNeedsRefreshing;
        set
        {
            _featureLineNeedsRefreshing = value;
            NotifyPropertyChanged(nameof(FeatureLineNeedsRefreshing));
        }
    }

    public bool PointsNeedsRefreshing
    {
        get => _pointsNeedsRefreshing;
        set
        {
            _pointsNeedsRefreshing = value;
            NotifyPropertyChanged(nameof(PointsNeedsRefreshing));
        }
    }

    public bool FileEventsNeedsRefreshing
    {
        get => _fileEventsNeedsRefreshing;
        set
        {
            _fileEventsNeedsRefreshing = value;
            NotifyPropertyChanged(nameof(FileEventsNeedsRefreshing));
        }
    }

    public bool QueriesNeedsRefreshing
    {
        get => _queriesNeedsRefreshing;
        set
        {
            _queriesNeedsRefreshing = value;
            NotifyPropertyChanged(nameof(QueriesNeedsRefreshing));
        }
    }

    /// <summary>
    /// Hiding this grid first clears IsSelected on each non-null feature line item, so a hidden
    /// grid keeps no selected rows.
    /// </summary>
    public System.Windows.Visibility ShowDataGridFeatureLines
    {
        get => _showDataGridFeatureLines;
        set
        {
            if (value == System.Windows.Visibility.Hidden)
            {
                foreach (var item in DataGridFeatureLineItems)
                {
                    if (item != null) item.IsSelected = false;
                }
            }
            SetProperty(ref _showDataGridFeatureLines, value);
        }
    }

    /// <summary>
    /// Every point item must be non-null here, since IsSelected is set without a null check when
    /// the grid is hidden.
    /// </summary>
    public System.Windows.Visibility ShowDataGridPoints
    {
        get => _showDataGridPoints;
        set
        {
            if (value == System.Windows.Visibility.Hidden)
            {
                foreach (var item in DataGridPointItems)
                {
                    item.IsSelected = false;
                }
            }
            SetProperty(ref _showDataGridPoints, value);
        }
    }

    /// <summary>
    /// Unlike the feature line, point and file grids, hiding the events or queries grid leaves item
    /// selection as it is.
    /// </summary>
    public System.Windows.Visibility ShowDataGridEvents
    {
        get => _showDataGridEvents;
        set
        {
            _showDataGridEvents = value;
            NotifyPropertyChanged(nameof(ShowDataGridEvents));
        }
    }

    public System.Windows.Visibility ShowDataGridQueries
    {
        get => _showDataGridQueries;
        set
        {
            _showDataGridQueries = value;
            NotifyPropertyChanged(nameof(ShowDataGridQueries));
        }
    }

    public System.Windows.Visibility ShowDataGridSHPFiles
    {
        get => _showDataGridSHPFiles;
        set
        {
            if (value == System.Windows.Visibility.Hidden)
            {
                foreach (var item in DataGridShpFileItems)
                {
                    if (item != null) item.IsSelected = false;
                }
            }
            SetProperty(ref _showDataGridSHPFiles, value);
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<SHPFeatureLine> DataGridFeatureLineItems { get; set; }
    public System.Collections.ObjectModel.ObservableCollection<SHPPoint> DataGridPointItems { get; set; }
    public System.Collections.ObjectModel.ObservableCollection<SHPFile> DataGridShpFileItems { get; set; }
    /// <summary>
    /// These read through to the current ImportEvents and QueryDwgInfs objects, so they reflect
    /// whatever GetDwgInfo last assigned; NotifyDataGrids raises change for them.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<SHPImportEvent> DataGridImportEventItems => ImportEvents.SHPImportEventsCollection;
    public System.Collections.ObjectModel.ObservableCollection<QueryDwgInfo> QueryDwgInfoItems => QueryDwgInfs.QueryDwgInfs;
    public bool IsPaletteVisibile { get; set; }
    /// <summary>
    /// The three grid collections must exist before GetDwgInfo runs, because it hides all grids and
    /// the hiding setters enumerate these collections.
    /// </summary>
    public SHPDwgInfo() : base(null)
    {
        DataGridFeatureLineItems = new System.Collections.ObjectModel.ObservableCollection<SHPFeatureLine>();
        DataGridPointItems = new System.Collections.ObjectModel.ObservableCollection<SHPPoint>();
        DataGridShpFileItems = new System.Collections.ObjectModel.ObservableCollection<SHPFile>();
        GetDwgInfo();
    }

    public void RefreshDrawingList()
    {
        GetDwgInfo();
    }

    /// <summary>
    /// Loads everything from the drawing in dependency order: names, feature lines, points, the
    /// event tree built from those two, then queries, and finally hides all grids and refreshes the
    /// tree.
    /// </summary>
    private void GetDwgInfo()
    {
        // The data always comes from the active document, whatever file name GetInstance was
        // called with.
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        using (doc.LockDocument())
        {
            using (var acTransactionFL = doc.TransactionManager.StartTransaction())
            {
                CivilDocument civilDoc = CivilApplication.ActiveDocument;
                var fileName = doc.Name;
                DrawingName = Path.GetFileNameWithoutExtension(fileName);
                DrawingPath = Path.GetDirectoryName(fileName);
                QueryDwgObjs = new QueryDwgObjects();
                SHPFeatureLines = new SHPFeatureLines(this);
                // Feature lines and points must be loaded before LoadShpImportEvents below,
                // because that method groups these two collections.
                SHPFeatureLines.SHPFeatureLinesCollection = civilDoc.GetSHPFeatureLines(SHPFeatureLines);
                SHPPoints = new SHPPoints(this);
                SHPPoints.Points = civilDoc.GetSHPPoints(SHPPoints);
                // On a refresh the existing events object stays bound and only its collection is
                // emptied; LoadShpImportEvents clears it again in any case.
                if (ImportEvents == null)
                {
                    ImportEvents = new SHPImportEvents(this) { SHPImportEventsCollection = new System.Collections.ObjectModel.ObservableCollection<SHPImportEvent>() };
                }
                else
                {
                    ImportEvents.SHPImportEventsCollection.Clear();
                }
                LoadShpImportEvents();

                QueryDwgInfs = new QueryDwgInfos(this);
                QueryDwgInfs.QueryDwgInfs = QueryDwgInfo.ReadQueriesFromDwg(QueryDwgInfs);
                // Each query is linked to its container before it is run.
                foreach (var qryDwgInfo in QueryDwgInfs.QueryDwgInfs)
                {
                    qryDwgInfo.ParentQryDwgInfos = QueryDwgInfs;
                    qryDwgInfo.RunQuery();
                }
                QueryDwgInfs.ParentSHPIwgInfo = this;
                foreach (var qryDwgInfo in QueryDwgInfs.QueryDwgInfs)
                {
                    // Each query item is pointed back at the holder of its query.
                    foreach (var qryItemDwg in qryDwgInfo.QueryHolder.QueryItems)
                    {
                        qryItemDwg.ParentQueryItemDwgHolder = qryDwgInfo.QueryHolder; 
                    }
                }

                // Hiding every grid also clears IsSelected on all feature line, point and
                // shapefile items.
                SetVisibilityOfDataGrids(false, false, false, false, false);
                NotifyPropertyChanged(nameof(TreeViewChildren));
                // The transaction is committed after the reads above.
                acTransactionFL.Commit();
            }
        }
    }

    /// <summary>
    /// Rebuilds the event tree in two passes. Example: feature lines A and B in event E1 from
    /// c:\x.shp and C:\X.SHP, point P in E1 from c:\y.shp, point Q in E2 from z.shp. Pass one makes
    /// E1 holding one file C:\X.SHP with A and B. Pass two reuses E1 and adds C:\Y.SHP with P, then
    /// creates E2 with Z.SHP. Points whose path matches a feature line file become a second file
    /// node and are not merged into the first.
    /// </summary>
    public void LoadShpImportEvents()
    {
        ImportEvents.SHPImportEventsCollection.Clear();
        var enames = (from f in SHPFeatureLines.SHPFeatureLinesCollection
                      group f by f.ImportEventName
                     into flGroup
                      select flGroup).ToList();
        var enamesPt = (from p in SHPPoints.Points
                        group p by p.ImportEventName
                    into ptGroup
                        select ptGroup).ToList();
        List<string> addedEvents = new List<string>();
        foreach (var fl in enames)
        {
            if(!fl.Any()) continue;
            // The event's name and date come from the first feature line in the group; dates on
            // the others are not compared.
            SHPImportEvent SHPImportEvents = new SHPImportEvent(ImportEvents)
            {
                ImportEventName = fl.First().ImportEventName,
                ImportDate = fl.First().ImportDate,
                NeedsRefreshing = false
            };
            addedEvents.Add(fl.First().ImportEventName);
            // Paths are upper-cased before Distinct, so files differing only in case fall into one
            // node, and SHPPathAndFile is stored upper-cased.
            var groupByFile = (from n in fl
                               select n.SHPPathAndFile.ToUpper()).Distinct().ToList();
            foreach (var shpName in groupByFile)
            {
                var featureLIndgroup = new System.Collections.ObjectModel.ObservableCollection<SHPFeatureLine>(fl.
                      ToList().Where(f => f.SHPPathAndFile.ToUpper() == shpName));
                SHPFile file = new SHPFile(SHPImportEvents);
                // The file node for feature lines gets the group's lines and an empty points
                // container.
                file.SHPFeatureLines = new SHPFeatureLines(featureLIndgroup, file);
                file.ImportDate = featureLIndgroup.First().ImportDate;
                file.NeedsRefreshing = false;
                file.SHPPoints = new SHPPoints(file);
                file.SHPFileDate = featureLIndgroup.First().SHPFileDate;
                file.SHPFileName = featureLIndgroup.First().SHPFileName;
                file.SHPPathAndFile = shpName;
                SHPImportEvents.SSHPFiles.Add(file);
            }
            ImportEvents.SHPImportEventsCollection.Add(SHPImportEvents);
        }

        foreach (var pt in enamesPt)
        {
            if(!pt.Any()) continue;
            bool newFile = true;
            SHPImportEvent SHPImportEvents;
            // An event already made in the feature line pass is reused and is not added to the
            // collection a second time; the newFile flag tracks this for the event, not for a
            // file.
            if (addedEvents.Contains(pt.First().ImportEventName))
            {
                // A match is always found, since addedEvents only holds names of events already
                // added to the collection.
                SHPImportEvents = ImportEvents.SHPImportEventsCollection.Where(i => i.ImportEventName == pt.First().ImportEventName).
                    FirstOrDefault();
                newFile = false;
            }
            else
            {
                SHPImportEvents = new SHPImportEvent(ImportEvents)
                {
                    ImportEventName = pt.First().ImportEventName,
                    ImportDate = pt.First().ImportDate,
                    NeedsRefreshing = false
                };
            }
            var groupByFilePt = (from n in pt
                                 select n.SHPPathAndFile.ToUpper()).Distinct().ToList();
            foreach (var shpName in groupByFilePt)
            {
                var pointsIngroup = new System.Collections.ObjectModel.ObservableCollection<SHPPoint>(pt.
                    ToList().Where(f => f.SHPPathAndFile.ToUpper() == shpName));
                // Point file nodes get an empty feature line container whose parent is this
                // SHPDwgInfo, while in the first pass the parent is the file.
                SHPFile file = new SHPFile(SHPImportEvents)
                {
                    SHPFeatureLines = new SHPFeatureLines(this),
                    ImportDate = pointsIngroup.First().ImportDate,
                    NeedsRefreshing = false,
                    SHPFileDate = pointsIngroup.First().SHPFileDate,
                    SHPFileName = pointsIngroup.First().SHPFileName,
                    SHPPathAndFile = shpName,
                };
                file.SHPPoints = new SHPPoints(file) { Points = pointsIngroup };
                SHPImportEvents.SSHPFiles.Add(file);
            }
            if (newFile)
            {
                ImportEvents.SHPImportEventsCollection.Add(SHPImportEvents);
            }
        }
        NotifyPropertyChanged(nameof(TreeViewChildren));
    }

    /// <summary>
    /// Refreshes one existing event node from the already loaded collections without regrouping or
    /// adding files. Items are matched by SHPFileName rather than the upper-cased full path used
    /// when building, so files with the same name in different folders receive the same items.
    /// Files left with no points and no feature lines are removed afterwards, because removing them
    /// inside the foreach would break the enumeration. The event itself stays even if no files
    /// remain.
    /// </summary>
    public void LoadShpImportEvent(string eventName, SHPImportEvent importEvent)
    {
        if (importEvent == null) return;
        List<SHPFeatureLine> featureList = SHPFeatureLines.SHPFeatureLinesCollection.Where(f=>f.ImportEventName == eventName).ToList();
        List<SHPPoint> ptList = SHPPoints.Points.Where(p=>p.ImportEventName == eventName).ToList();
        List<SHPFile> fileToDelete = new List<SHPFile>();
        foreach(var shpFile in importEvent.SSHPFiles)
        {
            shpFile.SHPFeatureLines.SHPFeatureLinesCollection = new System.Collections.ObjectModel.ObservableCollection<SHPFeatureLine>(featureList.Where(f=>f.SHPFileName == shpFile.SHPFileName).ToList());
            shpFile.SHPPoints.Points = new System.Collections.ObjectModel.ObservableCollection<SHPPoint>(ptList.Where(p=>p.SHPFileName == shpFile.SHPFileName).ToList());
            if (shpFile.PointCount + shpFile.FeatureLineCount == 0)
            {
                fileToDelete.Add(shpFile);
            }
        }
        foreach (var del in fileToDelete)
        {
            importEvent.SSHPFiles.Remove(del);
        }
    }

    /// <summary>
    /// Parameter order is queries, events, feature lines, points, files, which differs from the
    /// order of the assignments below.
    /// </summary>
    public void SetVisibilityOfDataGrids(bool showQueries, bool showEvents, bool showFeatureLines, bool showPoints, bool showShpFiles)
    {
        ShowDataGridFeatureLines = showFeatureLines ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        ShowDataGridPoints = showPoints ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        ShowDataGridEvents = showEvents ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        ShowDataGridQueries = showQueries ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        ShowDataGridSHPFiles = showShpFiles ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
    }

    /// <summary>
    /// Reloads only the top-level feature line list, with no document lock or transaction here, and
    /// does not rebuild the event tree.
    /// </summary>
    public void RefreshFeatureLines()
    {
        var civilDoc = CivilApplication.ActiveDocument;
        SHPFeatureLines.SHPFeatureLinesCollection = civilDoc.GetSHPFeatureLines(SHPFeatureLines);
    }

    public void RefreshPoints()
    {
        var civilDoc = CivilApplication.ActiveDocument;
        SHPPoints.Points = civilDoc.GetSHPPoints(SHPPoints);
    }
    /// <summary>
    /// Returns null for a null or empty name. Otherwise lookup is case-insensitive through
    /// upper-casing, so "C:\a.dwg" and "c:\A.DWG" share one instance. A miss creates and caches a
    /// new instance, which loads from the active document at once.
    /// </summary>
    public static SHPDwgInfo GetInstance(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) return null;
        if (DwgInfoDict == null)
        {
            DwgInfoDict = new Dictionary<string, SHPDwgInfo>();
        }
        if (DwgInfoDict.TryGetValue(fileName.ToUpper(), out var info))
        {
            return info;
        }
        info = new SHPDwgInfo();
        DwgInfoDict.Add(fileName.ToUpper(), info);
        return info;
    }

    /// <summary>
    /// Feature line ids come first, then point ids; nothing removes duplicates.
    /// </summary>
    public List<ObjectId> GetAllObjectIds()
    {
        List<ObjectId> ids = new List<ObjectId>();
        var fInds = GetFeatureLineObjIds();
        ids.AddRange(fInds);
        var pInds = GetPointObjIds();
        ids.AddRange(pInds);
        return ids;
    }
    public List<ObjectId> GetPointObjIds()
    {
        return SHPPoints.GetAllObjectIds();
    }
    public List<ObjectId> GetFeatureLineObjIds()
    {
        return SHPFeatureLines.GetAllObjectIds();
    }

    /// <summary>
    /// Raises change for every grid source, including the two that only read through to the current
    /// events and queries objects.
    /// </summary>
    public void NotifyDataGrids()
    {
        NotifyPropertyChanged(nameof(DataGridFeatureLineItems));
        NotifyPropertyChanged(nameof(DataGridPointItems));
        NotifyPropertyChanged(nameof(DataGridShpFileItems));
        NotifyPropertyChanged(nameof(DataGridImportEventItems));
        NotifyPropertyChanged(nameof(QueryDwgInfoItems));
    }
    /// <summary>
    /// Each command is created on first access and reused; its parameter is ignored.
    /// </summary>
    public ICommand ZoomTo => _zoomTo ??= new RelayCommand(param => OnZoomTo());
    /// <summary>
    /// Zooms to every feature line and point id under a document lock; any exception is logged with
    /// the method name rather than rethrown.
    /// </summary>
    private void OnZoomTo()
    {
        try
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.ZoomToObjIds(GetAllObjectIds());
            }
        }
        catch (System.Exception e)
        {
            C3DRUtilities.WriteErrorMessage("OnZoomTo", e.Message);
        }
    }

    public ICommand PanTo => _panTo ??= new RelayCommand(param => OnPanTo());
    /// <summary>
    /// Unlike zoom and select, panning runs without taking a document lock.
    /// </summary>
    private void OnPanTo()
    {
        try
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PanToObjectIds(GetAllObjectIds());
        }
        catch (System.Exception e)
        {
            C3DRUtilities.WriteErrorMessage("OnPanTo", e.Message);
        }
    }

    public ICommand Select => _select ??= new RelayCommand(param => OnSelect());
    private void OnSelect()
    {
        try
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Sets the editor's implied selection to all listed ids, then flushes graphics so
                // the highlight shows at once.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(GetAllObjectIds().ToArray());
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
        }
        catch (System.Exception e)
        {
            C3DRUtilities.WriteErrorMessage("OnSelect", e.Message);
        }
    }
    public ICommand RefreshObject => _onRefresh ??= new RelayCommand(param => OnRefresh());
    /// <summary>
    /// Runs a full reload and logs failures instead of throwing. If GetDwgInfo fails partway, the
    /// properties it had already replaced keep their new values.
    /// </summary>
    public void OnRefresh()
    {
        try
        {
            GetDwgInfo();
        }
        catch (Exception ee)
        {
            C3DRUtilities.WriteErrorMessage("OnRefresh", ee.Message);
        }
    }

}

/// <summary>
/// One imported curve row. Measurements are kept as display strings, and the parent is expected to
/// be the SHPFeatureLines container whose collection holds this row.
/// </summary>
public class SHPFeatureLine : SHPBase
{
    private string _length2D;
    private string _length3D;
    private string _area;
    private string _minElev;
    private string _maxElev;
    private string _minGrade;
    private RelayCommand _onRefresh;

    public SHPFeatureLine(SHPFeatureLines parent) : base(parent)
    {
    }

    public string Length2D
    {
        get => _length2D;
        set
        {
            _length2D = value;
            NotifyPropertyChanged(nameof(Length2D));
        }
    }
    public string Length3D
    {
        get => _length3D;
        set
        {
            _length3D = value;
            NotifyPropertyChanged(nameof(Length3D));
        }
    }
    public string Area
    {
        get => _area;
        set
        {
            _area = value;
            NotifyPropertyChanged(nameof(Area));
        }
    }
    public string MinimumElevation
    {
        get => _minElev;
        set
        {
            _minElev = value;
            NotifyPropertyChanged(nameof(MinimumElevation));
        }
    }
    public string MaxElevation
    {
        get => _maxElev;
        set => _maxElev = value;
    }

    public string MinGrade
    {
        get => _minGrade;
        set
        {
            _minGrade = value;
            NotifyPropertyChanged(nameof(MinGrade));
        }
    }

    public ICommand RefreshObject => _onRefresh ??= new RelayCommand(param => OnRefresh());
    /// <summary>
    /// Re-reads this row from its curve. If the object id is erased or no longer valid, the row
    /// removes itself from the parent collection and reads nothing.
    /// </summary>
    public void OnRefresh()
    {
        try
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                if (ObjId.IsErased || !ObjId.IsValid)
                {
                    (_parent as SHPFeatureLines).SHPFeatureLinesCollection.Remove(this);
                    return;
                }
                using (doc.TransactionManager.StartTransaction())
                {
                    // The fresh values are copied one property at a time, so the same bound row
                    // updates in place instead of being replaced. The transaction is only disposed
                    // and never committed, since nothing is written.
                    Curve sSHPCurve = ObjId.GetObject(OpenMode.ForRead) as Curve;
                    var parent = _parent as SHPFeatureLines;
                    var info = sSHPCurve.GetSHPFeatureLineData(parent);
                    Area = info.Area;
                    ImportDate = info.ImportDate;
                    ImportEventName = info.ImportEventName;
                    LayerName = info.LayerName;
                    Length2D = info.Length2D;
                    Length3D = info.Length3D;
                    MaxElevation = info.MaxElevation;
                    MinGrade = info.MinGrade;
                    MinimumElevation = info.MinimumElevation;
                    Name = info.Name;
                    SHPFileDate = info.SHPFileDate;
                    SHPFileName = info.SHPFileName;
                    SHPFilePath = info.SHPFilePath;
                    SHPPathAndFile = info.SHPPathAndFile;
                    StyleName = info.StyleName;
                }
            }
        }
        catch (Exception ee)
        {
            C3DRUtilities.WriteErrorMessage("OnRefresh", ee.Message);
        }
    }
}
