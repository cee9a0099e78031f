/*
 * Runs a user-defined attribute query over the points and feature lines in the active drawing and
 * holds the matches for display and selection. RunQuery gathers drawing objects and flattens each
 * into an ExpandoObject holding its object id plus the queried property values keyed by name. It
 * then turns these into builder-made objects and filters them with a Dynamic LINQ string from
 * QueryHolder, and the matches fill SHPPoints and SHPFeatureLines. UI commands zoom, pan, select,
 * refresh, edit, delete and export using those results. Query definitions round-trip through
 * XmlSerializer for copying, storing in command settings and file export, and each deserialization
 * must restore the parent links marked XmlIgnore.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.Palette;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Creators;
using AeccSHPImportExportApp.PropertySets;

namespace AeccSHPImportExportApp.Query;

public class QueryDwgInfo : BaseViewModel
{
    private string _queryName;
    private bool _filterPointsOnly;
    private bool _filterFeatureLinesOnly;
    private bool _filterAllObjects;
    /// <summary>
    /// Command fields start null and are filled on first read of their ICommand property, so every
    /// binding gets the same cached instance.
    /// </summary>
    private RelayCommand _zoomTo;
    private RelayCommand _panTo;
    private RelayCommand _select;
    private RelayCommand _onRefresh;
    private RelayCommand _editQuery;
    private RelayCommand _deleteQuery;
    private RelayCommand _exportQuery;

    /// <summary>
    /// Not written to XML, so after deserialization it stays null until GetCopy or
    /// ReadQueriesFromDwg sets it again.
    /// </summary>
    [XmlIgnore]
    public QueryDwgInfos ParentQryDwgInfos { get; set; }

    public string QueryName
    {
        get => _queryName;
        set
        {
            // The parameterless NotifyPropertyChanged defined at the bottom of this class is the
            // one called here, so a rename also raises change notices for both counts.
            _queryName = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Serialized with the query; its items supply the queried properties and the filter string
    /// that RunQuery applies.
    /// </summary>
    public QueryItemDwgHolder QueryHolder { get; set; }

    [XmlIgnore]
    public SHPFeatureLines SHPFeatureLines { get; set; }

    [XmlIgnore]
    public SHPPoints SHPPoints { get; set; }

    [XmlIgnore]
    public IList ImportObjects
    {
        get
        {
            // A new CompositeCollection is built on each read, holding only the non-empty groups.
            // For example, 3 feature lines and 0 points give a single entry. Raising a change for
            // ImportObjects therefore makes a binding rebuild its list.
            var comCol = new CompositeCollection();
            if (FeatureLineCount > 0)
                comCol.Add(SHPFeatureLines);
            if (PointCount > 0)
                comCol.Add(SHPPoints);
            return comCol;
        }
    }

    [XmlIgnore]
    public int FeatureLineCount
    {
        get
        {
            // If SHPFeatureLines has been set to null, it is replaced with an empty one tied to
            // this query, so the count reads 0 rather than throwing.
            if (SHPFeatureLines is null)
                SHPFeatureLines = new SHPFeatureLines(this);
            return SHPFeatureLines.SHPFeatureLinesCollection.Count();
        }
    }

    [XmlIgnore]
    public int PointCount
    {
        get
        {
            // Same lazy replacement as FeatureLineCount, for the points holder.
            if (SHPPoints is null)
                SHPPoints = new SHPPoints(this);
            return SHPPoints.Points.Count();
        }
    }

    public bool FilterPointsOnly
    {
        get => _filterPointsOnly;
        set => SetProperty(ref _filterPointsOnly, value);
    }

    public bool FilterFeatureLinesOnly
    {
        get => _filterFeatureLinesOnly;
        set => SetProperty(ref _filterFeatureLinesOnly, value);
    }

    public bool FilterAllObjects
    {
        get => _filterAllObjects;
        set => SetProperty(ref _filterAllObjects, value);
    }

    public QueryDwgInfo(QueryDwgInfos parent)
        : base(parent)
    {
        // Holder and result containers are created with this query as their owner;
        // FilterAllObjects starts true so a new query covers both object kinds.
        ParentQryDwgInfos = parent;
        QueryHolder = new QueryItemDwgHolder(this);
        SHPFeatureLines = new SHPFeatureLines(this);
        SHPPoints = new SHPPoints(this);
        FilterAllObjects = true;
    }

    public QueryDwgInfo(List<string> existQryNames, QueryDwgInfos parentQryDwgInfs)
        : base(parentQryDwgInfs)
    {
        ParentQryDwgInfos = parentQryDwgInfs;
        // The base name and the names already in use are passed to CheckNameAndIncrement to get
        // this query's name.
        QueryName = "Query-1".CheckNameAndIncrement(existQryNames);
        QueryHolder = new QueryItemDwgHolder(this) { ParentQueryDwgInfo = this, };
        SHPFeatureLines = new SHPFeatureLines(this);
        SHPPoints = new SHPPoints(this);
        FilterAllObjects = true;
    }

    /// <summary>
    /// XmlSerializer needs a parameterless constructor; it leaves the parent null and
    /// FilterAllObjects false, and the deserializer then sets the stored filter values.
    /// </summary>
    public QueryDwgInfo()
        : base(null)
    {
        QueryHolder = new QueryItemDwgHolder(this);
        SHPFeatureLines = new SHPFeatureLines(this);
        SHPPoints = new SHPPoints(this);
    }

    public void RunQuery()
    {
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Editor ed = doc.Editor;
        try
        {
            using (doc.LockDocument())
            {
                // New collection instances replace the old ones, so anything still holding the
                // previous references (such as the parent's data grids) must be handed the new
                // ones; OnRefresh does this.
                SHPFeatureLines.SHPFeatureLinesCollection = new ObservableCollection<SHPFeatureLine>();
                SHPPoints.Points = new ObservableCollection<SHPPoint>();
                using (var trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    var queryProperties = QueryHolder.QueryItems.Select(p => p.QueryObjProperty).ToList();
                    var queryField = QueryObjectBuilder.GetQueryFields(queryProperties);

                    // With no query fields the method returns here, leaving both result
                    // collections empty and raising no change notices.
                    if (queryField.Count == 0) { return; }

                    var objectIdis = new List<ObjectId>();
                    var polyLineObjectIds = new List<ObjectId>();
                    var dwgData = new List<dynamic>();


                    // Only the two narrowing flags are read here; FilterAllObjects itself is not
                    // consulted by RunQuery.
                    if (!FilterFeatureLinesOnly)
                    {
                        // Points are collected when any query item targets point, UDP or
                        // property-set data, because those property kinds can be read from points.
                        if (QueryHolder.QueryItems.Any(x => x.QueryObjProperty.CivilObjType == CivilObjectType.Point)
                            || QueryHolder.QueryItems.Any(x => x.QueryObjProperty.CivilObjType == CivilObjectType.UDP)
                            || QueryHolder.QueryItems.Any(x => x.QueryObjProperty.CivilObjType == CivilObjectType.PropertySet))
                        {
                            objectIdis = ed.GetByTypesNested(CivilObjectType.Point);
                            FillPointInformation(queryProperties, objectIdis, dwgData);
                        }
                    }

                    if (!FilterPointsOnly)
                    {
                        // Feature lines are collected only for feature-line or property-set items,
                        // since UDP and point properties are not read from curves.
                        if (QueryHolder.QueryItems.Any(x => x.QueryObjProperty.CivilObjType == CivilObjectType.FeatureLine)
                            || QueryHolder.QueryItems.Any(x => x.QueryObjProperty.CivilObjType == CivilObjectType.PropertySet))
                        {
                            polyLineObjectIds = ed.GetByTypesNested(CivilObjectType.FeatureLine);
                            FillCurveInformation(queryProperties, polyLineObjectIds, dwgData);
                        }
                    }

                    // Each flattened record becomes an instance of the builder's object type so
                    // the Dynamic LINQ Where below can reach its properties by name.
                    var builder = new QueryObjectBuilder(queryField);
                    var lst = builder.GetObjectList();

                    foreach (dynamic item in dwgData)
                    {
                        var obj = QueryObjectBuilder.CreateQueryObject(builder, item);
                        lst.Add(obj);
                    }

                    foreach (dynamic item in lst.AsQueryable().Where(QueryHolder.ToLinqQueryString()))
                    {
                        // The result objects are builder-made types, so the object id is read back
                        // by reflection through the same property name the Fill methods used as
                        // the id key.
                        var objId = item.GetType().GetProperty(CreatorsCogoPoint.PointObjId).GetValue(item);
                        // The runtime class's DXF name picks the conversion: CogoPoint and DBPoint
                        // become point entries, and everything else is treated as a Curve and
                        // becomes a feature line entry.
                        if (objId.ObjectClass.DxfName
                            == RXObject.GetClass(typeof(CogoPoint)).DxfName)
                        {
                            var shpPt = (objId.GetObject(OpenMode.ForRead) as CogoPoint).GetSHPPointData(SHPPoints);
                            SHPPoints.Points.Add(shpPt);
                        }
                        else if (objId.ObjectClass.DxfName
                            == RXObject.GetClass(typeof(DBPoint)).DxfName)
                        {
                            var shpPt = (objId.GetObject(OpenMode.ForRead) as DBPoint).GetSHPPointData(SHPPoints);
                            SHPPoints.Points.Add(shpPt);
                        }
                        else
                        {
                            var shpFl = (objId.GetObject(OpenMode.ForRead) as Curve).GetSHPFeatureLineData(SHPFeatureLines);
                            SHPFeatureLines.SHPFeatureLinesCollection.Add(shpFl);
                        }
                    }

                    // Notices go out only after every match is added, so bound views refresh once
                    // per query run.
                    NotifyPropertyChanged(nameof(ImportObjects));
                    NotifyPropertyChanged(nameof(SHPFeatureLines));
                    NotifyPropertyChanged(nameof(SHPPoints));
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any failure during collection or filtering is reported on the command line; results
            // already added stay in the collections.
            ed.WriteMessage(Environment.NewLine + Properties.Resources.Error_ + ex.Message);
        }
    }

    private static void FillCurveInformation(List<QueryObjectProperty> props, List<ObjectId> curveObjIds, List<dynamic> dwgData)
    {
        foreach (ObjectId curveObj in curveObjIds)
        {
            var dbObj = curveObj.GetObject(OpenMode.ForRead);
            var curve = dbObj as Curve;

            // Each curve becomes one record holding its object id plus one entry per query
            // property, so it carries fields for point and UDP properties too, as null or empty
            // placeholders.
            dynamic d = new ExpandoObject();
            var d2 = d as IDictionary<String, Object>;
            d2.Add(CreatorsCogoPoint.PointObjId, curveObj);

            foreach (var prop in props)
            {
                switch (prop.CivilObjType)
                {
                    case CivilObjectType.Point:
                        AddPropertyToDictionary(d2, prop, null);
                        break;
                    case CivilObjectType.FeatureLine:
                        AddPropertyToDictionary(d2, prop, curve.GetFeatureLineProperty(prop));
                        break;
                    case CivilObjectType.PropertySet:
                        AddPropertyToDictionary(d2, prop, curve.GetPropertySet(prop));
                        break;
                    case CivilObjectType.UDP:
                        AddPropertyToDictionary(d2, prop, null);
                        break;
                    default:
                        break;
                }
            }
            // Unlike FillPointInformation, every curve is added even when no property yielded a
            // value.
            dwgData.Add(d);
        }
    }

    private static void FillPointInformation(List<QueryObjectProperty> props, List<ObjectId> ptObjIds, List<dynamic> dwgData)
    {
        foreach (ObjectId ptObj in ptObjIds)
        {
            var dbObj = ptObj.GetObject(OpenMode.ForRead);

            dynamic d = new ExpandoObject();
            var d2 = d as IDictionary<String, Object>;
            d2.Add(CreatorsCogoPoint.PointObjId, ptObj);

            foreach (var prop in props)
            {
                switch (prop.CivilObjType)
                {
                    case CivilObjectType.Point:
                        // A point property is read from a CogoPoint if the object is one,
                        // otherwise from a DBPoint; any other object gets no entry for it.
                        var cgPt = dbObj as CogoPoint;
                        if (cgPt != null)
                        {
                            AddPropertyToDictionary(d2, prop, cgPt.GetPointProperty(prop));
                        }
                        else
                        {
                            var dbPt = dbObj as DBPoint;
                            if (dbPt != null)
                            {
                                AddPropertyToDictionary(d2, prop, dbPt.GetPointProperty(prop));
                            }
                        }
                        break;
                    case CivilObjectType.FeatureLine:
                        AddPropertyToDictionary(d2, prop, null);
                        break;
                    case CivilObjectType.PropertySet:
                        // A property-set value is added only when the lookup returns something, so
                        // a point without that set has no key for it.
                        var pso =
                            PropertySetTools.GetProperty(dbObj, 
                                prop.UDPClassificationNameOrPropertySetName, prop.PropertyName);
                        if (pso != null)
                            AddPropertyToDictionary(d2, prop, pso);
                        break;
                    case CivilObjectType.UDP:
                        // UDP values exist only on CogoPoints; a DBPoint gets no entry for them.
                        var cgPt2 = dbObj as CogoPoint;
                        if (cgPt2 != null)
                        {
                            AddPropertyToDictionary(d2, prop, cgPt2.GetPointUDPProperty(prop.PropertyName));
                        }
                        break;

                    default:
                        break;
                }
            }
            // A record is kept only if something beyond the id key was added. Example: a query
            // with just a UDP item run over a DBPoint leaves Count at 1, so the point is dropped.
            // Adding a feature-line item puts in a placeholder, which raises Count to 2 and keeps
            // it.
            if (d2.Count > 1)
                dwgData.Add(d);
        }
    }

    private static void AddPropertyToDictionary(IDictionary<string, object> cgPtDict, QueryObjectProperty prop, object objToAdd)
    {
        // The first real value stored for a property name wins; a later query item with the same
        // property name only replaces an empty placeholder value.
        if (cgPtDict.ContainsKey(prop.PropertyName))
        {
            var existing = cgPtDict[prop.PropertyName];
            if (objToAdd != null && (existing == null || (existing is string s && s.Length == 0)))
                cgPtDict[prop.PropertyName] = objToAdd;
            return;
        }

        // A null for a string-typed property is stored as an empty string, which the duplicate
        // check above still treats as replaceable. Example: a feature-line item named "Name" first
        // stores "" on a point record, and a later point item named "Name" returning "P1"
        // overwrites it.
        if (prop.ObjectType == typeof(string))
        {
            if (objToAdd == null) { objToAdd = ""; }
            cgPtDict.Add(prop.PropertyName, objToAdd);
        }
        else
        {
            cgPtDict.Add(prop.PropertyName, objToAdd);
        }
    }

    public List<ObjectId> GetAllObjectIds()
    {
        // Feature-line ids come first, then point ids; zoom, pan and select all act on this
        // combined list.
        var lst = new List<ObjectId>();
        lst.AddRange(SHPFeatureLines.GetAllObjectIds());
        lst.AddRange(SHPPoints.GetAllObjectIds());
        return lst;
    }

    [XmlIgnore]
    public ICommand ZoomTo
    {
        get
        {
            if (_zoomTo is null)
                _zoomTo = new RelayCommand(param => OnZoomTo());
            return _zoomTo;
        }
    }

    public void OnZoomTo()
    {
        try
        {
            // The document is locked around the editor view change, as done for every drawing
            // access in this class.
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.ZoomToObjIds(GetAllObjectIds());
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage(nameof(OnZoomTo), ex.Message);
        }
    }

    [XmlIgnore]
    public ICommand PanTo
    {
        get
        {
            if (_panTo is null)
                _panTo = new RelayCommand(param => OnPanTo());
            return _panTo;
        }
    }

    public void OnPanTo()
    {
        try
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Pans to the current results without changing the zoom level, using the same id
                // list as ZoomTo.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.PanToObjectIds(GetAllObjectIds());
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage(nameof(OnPanTo), ex.Message);
        }
    }

    [XmlIgnore]
    public ICommand Select
    {
        get
        {
            if (_select is null)
                _select = new RelayCommand(param => OnSelect());
            return _select;
        }
    }

    public void OnSelect()
    {
        try
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Making the results the implied selection lets a following command act on them;
                // FlushGraphics redraws so the highlight appears at once.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(GetAllObjectIds().ToArray());
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage(nameof(OnSelect), ex.Message);
        }
    }

    [XmlIgnore]
    public ICommand RefreshObject
    {
        get
        {
            if (_onRefresh is null)
                _onRefresh = new RelayCommand(param => OnRefresh());
            return _onRefresh;
        }
    }

    public void OnRefresh()
    {
        try
        {
            // RunQuery swaps in new collection instances, so the parent's data grids are pointed
            // at the new ones right after.
            RunQuery();
            ParentQryDwgInfos.ParentSHPIwgInfo.DataGridPointItems = SHPPoints.Points;
            ParentQryDwgInfos.ParentSHPIwgInfo.DataGridFeatureLineItems = SHPFeatureLines.SHPFeatureLinesCollection;
            NotifyPropertyChanged(nameof(PointCount));
            NotifyPropertyChanged(nameof(FeatureLineCount));
        }
        catch (System.Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                "\n" + Properties.Resources.Error_ + ex.Message);
        }
        // Raised even when the refresh failed, so counts and name are re-read in every case.
        this.NotifyPropertyChanged();
    }

    [XmlIgnore]
    public ICommand EditQuery
    {
        get
        {
            if (_editQuery is null)
                _editQuery = new RelayCommand(param => OnEditQuery());
            return _editQuery;
        }
    }

    public void OnEditQuery()
    {
        try
        {
            // The names passed to the dialog include this query's own current name.
            var lst = ParentQryDwgInfos.QueryDwgInfs.Select(x => x.QueryName).ToList();
            // Editing works on a serialized copy, so cancelling the dialog leaves this query
            // untouched.
            var cpy = this.GetCopy();

            if (WindowUtility.ShowModalWindow(new QueryDwgWindow(cpy, lst)))
            {
                // Only the fields the dialog can change are copied back; the query then reruns and
                // the whole query list is stored again.
                QueryHolder = cpy.QueryHolder;
                QueryName = cpy.QueryName;
                FilterFeatureLinesOnly = cpy.FilterFeatureLinesOnly;
                FilterPointsOnly = cpy.FilterPointsOnly;
                FilterAllObjects = cpy.FilterAllObjects;
                RunQuery();
                QueryDwgInfo.WriteQueriesToDwg(ParentQryDwgInfos.QueryDwgInfs);
                ParentQryDwgInfos.ParentSHPIwgInfo.NotifyDataGrids();
                NotifyPropertyChanged(nameof(PointCount));
                NotifyPropertyChanged(nameof(FeatureLineCount));
            }
        }
        catch (System.Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                "\n" + Properties.Resources.Error_ + ex.Message);
        }
    }

    [XmlIgnore]
    public ICommand DeleteQuery
    {
        get
        {
            if (_deleteQuery is null)
                _deleteQuery = new RelayCommand(param => OnDeleteQuery());
            return _deleteQuery;
        }
    }

    public void OnDeleteQuery()
    {
        try
        {
            // The remaining list is written back at once, so the stored queries match what is
            // shown.
            ParentQryDwgInfos.QueryDwgInfs.Remove(this);
            QueryDwgInfo.WriteQueriesToDwg(ParentQryDwgInfos.QueryDwgInfs);
        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage(nameof(OnDeleteQuery), ex.Message);
        }
    }

    [XmlIgnore]
    public ICommand ExportQuery
    {
        get
        {
            if (_exportQuery is null)
                _exportQuery = new RelayCommand(param => OnExportQuery());
            return _exportQuery;
        }
    }

    public void OnExportQuery()
    {
        // Exports only this query, wrapped in a one-item collection by the Export overloads.
        this.Export();
    }

    public QueryDwgInfo GetCopy()
    {
        // XML round-trip copy: only public settable members without XmlIgnore (name, holder and
        // filter flags) are carried over, and the result containers are not. The instance made
        // here is replaced by the deserialized one.
        var cpy = new QueryDwgInfo(new List<string>(), this.ParentQryDwgInfos);
        XmlSerializer serializer = new XmlSerializer(typeof(QueryDwgInfo));
        StringBuilder sb = new StringBuilder();
        using (TextWriter writer = new StringWriter(sb))
        {
            serializer.Serialize(writer, this);
        }
        using (StringReader reader = new StringReader(sb.ToString()))
        {
            cpy = serializer.Deserialize(reader) as QueryDwgInfo;
            // Parent links are XmlIgnore and the parameterless constructor leaves them unset, so
            // the whole chain down to each query item is rewired to the copy.
            cpy.ParentQryDwgInfos = this.ParentQryDwgInfos;
            cpy.QueryHolder.ParentQueryDwgInfo = cpy;
            cpy.QueryHolder.ParentQueryDwgInfo.ParentQryDwgInfos = this.ParentQryDwgInfos;
            foreach (var i in cpy.QueryHolder.QueryItems)
            {
                i.ParentQueryItemDwgHolder = cpy.QueryHolder;
                i.ParentQueryItemDwgHolder.ParentQueryDwgInfo = cpy;
                // Each item re-derives its properties after its parent link is set.
                i.FillProperties();
            }
            return cpy;
        }
    }

    public static ObservableCollection<QueryDwgInfo> ReadQueriesFromDwg(QueryDwgInfos parentQryDwgInfos)
    {
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        try
        {
            using (doc.LockDocument())
            {
                // An empty or missing stored string yields a new empty collection from the end of
                // the method.
                var qryData = CommandSettings.ReadCommandDefault(CommandSettings.ImportQueriesKey, "");
                if (!string.IsNullOrEmpty(qryData))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<QueryDwgInfo>));

                    using (StringReader reader = new StringReader(qryData))
                    {
                        var obsv = serializer.Deserialize(reader) as ObservableCollection<QueryDwgInfo>;
                        foreach (var i in obsv)
                        {
                            // Same rewiring as in GetCopy: each deserialized query and its items
                            // are attached to the given parent before they are returned.
                            i.ParentQryDwgInfos = parentQryDwgInfos;
                            i.QueryHolder.ParentQueryDwgInfo = i;
                            i.QueryHolder.ParentQueryDwgInfo.ParentQryDwgInfos = parentQryDwgInfos;
                            foreach (var u in i.QueryHolder.QueryItems)
                            {
                                u.ParentQueryItemDwgHolder = i.QueryHolder;
                                u.ParentQueryItemDwgHolder.ParentQueryDwgInfo = i;
                                u.FillProperties();
                            }
                        }
                        return obsv;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Read or parse errors are reported and an empty collection is returned rather than
            // throwing.
            doc.Editor.WriteMessage("\n" + Properties.Resources.Error_reading_queries + ex.Message);
        }
        return new ObservableCollection<QueryDwgInfo>();
    }

    public static void WriteQueriesToDwg(ObservableCollection<QueryDwgInfo> queries)
    {
        // A null list writes nothing; otherwise the whole collection replaces the stored string,
        // so deleting and editing both rely on rewriting the full set.
        if (queries != null)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                XmlSerializer serializer =
                                new XmlSerializer(typeof(ObservableCollection<QueryDwgInfo>));

                StringBuilder sb = new StringBuilder();
                using (TextWriter writer = new StringWriter(sb))
                {
                    serializer.Serialize(writer, queries);
                }
                CommandSettings.WriteCommandDefault(CommandSettings.ImportQueriesKey, sb.ToString());
            }
        }
    }

    public void Export()
    {
        try
        {
            // A single query is saved in the same collection format as the multi-query export, so
            // Import and ReadQueriesFromDwg read either kind of file.
            Export(new ObservableCollection<QueryDwgInfo>() { this });
        }
        catch (System.Exception ex)
        {
            Logger.AddErrorMessage("Export Query", ex.Message);
        }
    }

    public static void Export(ObservableCollection<QueryDwgInfo> queries)
    {
        try
        {
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.Title = Properties.Resources.Save_Queries_File;
                saveFileDialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;
                // Cancelling the dialog writes nothing; write failures go to the logger instead of
                // propagating.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<QueryDwgInfo>));
                    using (TextWriter writer = new StreamWriter(saveFileDialog.FileName))
                    {
                        serializer.Serialize(writer, queries);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.AddErrorMessage("Export Queries", ex.Message);
        }
    }

    public static ObservableCollection<QueryDwgInfo> Import()
    {
        // Returned as-is when the dialog is cancelled or reading fails, giving an empty
        // collection.
        var qryColl = new ObservableCollection<QueryDwgInfo>();
        try
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Title = Properties.Resources.Open_Queries_File;
                openFileDialog.Filter = Properties.Resources.XML_files_xmlxmlAll_files_;
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<QueryDwgInfo>));
                    using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                    {
                        // The items come straight from deserialization, so their parent links are
                        // not set in this method.
                        qryColl = serializer.Deserialize(reader) as ObservableCollection<QueryDwgInfo>;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.AddErrorMessage("Import Queries", ex.Message);
        }
        return qryColl;
    }

    /// <summary>
    /// Raising both counts makes bindings re-read their getters, which also recreate a null results
    /// holder.
    /// </summary>
    private void NotifyPropertyChanged()
    {
        this.NotifyPropertyChanged("FeatureLineCount");
        this.NotifyPropertyChanged("PointCount");
        this.NotifyPropertyChanged("QueryName");
    }
}
