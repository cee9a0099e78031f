// Stand-in for the CAD host: more civil objects of Autodesk.Civil.DatabaseServices (feature lines
// and sites, styles and label styles, point description keys, point group queries) and the
// feature-line command settings. Feature lines are held as their points; every vertex is a PI point.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil
{
    public enum FeatureLinePointType { PIPoint = 1, ElevationPoint = 2, AllPoints = 3 }
}

namespace Autodesk.Civil.Settings
{
    public class SettingsNameFormatCmdCreateFeatureLines
    {
        public Property<string> FeatureLine { get; } = new Property<string>("Feature Line (<[Next Counter(CP)]>)");
    }

    public class SettingsCmdCreateFeatureLines : SettingsAmbient
    {
        public SettingsNameFormatCmdCreateFeatureLines NameFormat { get; } = new SettingsNameFormatCmdCreateFeatureLines();
        public SettingsStylesCmd Styles { get; } = new SettingsStylesCmd();
    }

    /// <summary>Default style names and ids of the commands' settings ("Standard" / none).</summary>
    public class SettingsStylesCmd
    {
        public Property<string> FeatureLineStyle { get; } = new Property<string>("Standard");
        public Property<Autodesk.AutoCAD.DatabaseServices.ObjectId> FeatureLineStyleId { get; } = new Property<Autodesk.AutoCAD.DatabaseServices.ObjectId>(Autodesk.AutoCAD.DatabaseServices.ObjectId.Null);
        public Property<string> Point { get; } = new Property<string>("Standard");
        public Property<string> PointLabel { get; } = new Property<string>("Standard");
    }

    public class SettingsCmdCreatePoints : SettingsAmbient
    {
        public SettingsStylesCmd Styles { get; } = new SettingsStylesCmd();
    }

    public class SettingsGrading : SettingsAmbient
    {
        public SettingsStylesCmd Styles { get; } = new SettingsStylesCmd();
    }

    public class SettingsSurface : SettingsAmbient { }

    public class SettingsCmdAddSurfaceBreaklines : SettingsAmbient
    {
        public SettingsDataOptions DataOptions { get; } = new SettingsDataOptions();
    }

    public class SettingsDataOptions
    {
        public Property<double> MidOrdinateDistance { get; } = new Property<double>(1.0);
    }

    public enum SettingsObjectLayerType { FeatureLine = 6 }

    public class SettingsObjectLayer
    {
        internal SettingsObjectLayer(string layerName) { LayerName = layerName; }
        public string LayerName { get; set; }
    }

    /// <summary>The layer each kind of object is made on ("0" unless set).</summary>
    public class SettingsObjectLayers
    {
        private readonly Dictionary<SettingsObjectLayerType, SettingsObjectLayer> _layers = new Dictionary<SettingsObjectLayerType, SettingsObjectLayer>();

        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType settingsType)
        {
            if (!_layers.TryGetValue(settingsType, out SettingsObjectLayer layer)) _layers[settingsType] = layer = new SettingsObjectLayer("0");
            return layer;
        }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>A named style; the drawing file line names its type (FeatureLineStyle, PointStyle, LabelStyle).</summary>
    public abstract class StyleBase : DBObject
    {
        public string Name { get; set; } = "";

        internal override string DefaultKey => Name;
        internal abstract string CollectionKey { get; }
        internal override DBObject DefaultOwner(Database db) { return CivilDocument.CivilDictionary(db, CollectionKey); }
        internal override void WriteFields(DrawingRecord record) { record.Set("name", Name); }
        internal override void ReadFields(DrawingRecord record) { Name = record.Get("name"); }

        /// <summary>Adds a copy of the style to the other drawing unless it has one of that name (styles here hold no settings to overwrite).</summary>
        public void ExportTo(Database destination, StyleConflictResolverType conflictResolver)
        {
            // The conflict resolver argument is ignored in this stub, so an existing style of the
            // same name is always kept. Civil 3D instead applies the chosen resolver, which can
            // overwrite the existing style.
            DBDictionary styles = CivilDocument.CivilDictionary(destination, CollectionKey);
            if (styles.Contains(Name)) return;
            var copy = (StyleBase)Activator.CreateInstance(GetType());
            copy.Name = Name;
            styles.SetAt(Name, copy);
        }
    }

    public enum StyleConflictResolverType { OverwriteUnreferencedStyles = 2 }

    public enum FeatureLineDisplayStyleProfileType { Vertical = 0, CrossSlopes = 1, LongSlopes = 2, Profile = 3 }

    /// <summary>How one part of an object is shown: layer and linetype.</summary>
    public class DisplayStyle
    {
        public string Layer { get; set; } = "0";
        public string Linetype { get; set; } = "ByLayer";
    }

    /// <summary>A feature line style with its plan, model, profile and section display.</summary>
    public class FeatureLineStyle : StyleBase
    {
        private readonly Dictionary<string, DisplayStyle> _displayStyles = new Dictionary<string, DisplayStyle>();

        internal override string CollectionKey => "AECC_FEATURELINE_STYLES";

        private DisplayStyle Display(string key)
        {
            if (!_displayStyles.TryGetValue(key, out DisplayStyle style)) _displayStyles[key] = style = new DisplayStyle();
            return style;
        }

        public DisplayStyle GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType type) { return Display("Profile" + type); }
        public DisplayStyle GetFeatureLineDisplayStyleModel() { return Display("Model"); }
        public DisplayStyle GetFeatureLineDisplayStylePlan() { return Display("Plan"); }
        public DisplayStyle GetSectionMarkerDisplayStyleSection() { return Display("Section"); }
    }

    public class PointStyle : StyleBase { internal override string CollectionKey => "AECC_POINT_STYLES"; }

    /// <summary>A label style; child styles name their parent in the drawing file (parent=handle).</summary>
    public class LabelStyle : StyleBase
    {
        internal override string CollectionKey => "AECC_POINT_LABEL_STYLES";
        public ObjectId Parent { get; set; }

        private List<ObjectId> Children => CivilDocument.CivilDictionary(Database, CollectionKey).Select(e => e.Value).Where(id => ((LabelStyle)id.Target).Parent == ObjectId).ToList();

        public int ChildrenCount => Children.Count;
        public ObjectId this[int index] => Children[index];

        internal override void WriteFields(DrawingRecord record) { base.WriteFields(record); record.SetId("parent", Parent); }
        internal override void ReadFields(DrawingRecord record) { base.ReadFields(record); Parent = record.GetId("parent"); }
    }

    /// <summary>The styles of one kind, by id.</summary>
    public class StyleCollectionBase : IEnumerable<ObjectId>
    {
        private readonly Database _db;
        private readonly string _key;
        private readonly bool _topLevelOnly;

        internal StyleCollectionBase(Database db, string key, bool topLevelOnly = false) { _db = db; _key = key; _topLevelOnly = topLevelOnly; }

        private List<ObjectId> Ids => CivilDocument.CivilDictionary(_db, _key).Select(e => e.Value)
            .Where(id => !_topLevelOnly || (id.Target as LabelStyle)?.Parent.IsNull != false).ToList();

        public int Count => Ids.Count;
        public ObjectId this[int index] => Ids[index];
        public ObjectId this[string name] => Ids.First(id => ((StyleBase)id.Target).Name == name);
        public bool Contains(string name) { return Ids.Any(id => ((StyleBase)id.Target).Name == name); }

        public ObjectId Add(string name)
        {
            StyleBase style = _key == "AECC_FEATURELINE_STYLES" ? new FeatureLineStyle() : _key == "AECC_POINT_STYLES" ? (StyleBase)new PointStyle() : new LabelStyle();
            style.Name = name;
            return CivilDocument.CivilDictionary(_db, _key).SetAt(name, style);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return Ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PointStyleCollection : StyleCollectionBase
    {
        internal PointStyleCollection(Database db) : base(db, "AECC_POINT_STYLES") { }
    }

    public class LabelStyleCollection : StyleCollectionBase
    {
        internal LabelStyleCollection(Database db) : base(db, "AECC_POINT_LABEL_STYLES", true) { }
    }

    public class PointLabelStylesRoot
    {
        internal PointLabelStylesRoot(Database db) { LabelStyles = new LabelStyleCollection(db); }
        public LabelStyleCollection LabelStyles { get; }
    }

    public class LabelStylesRoot
    {
        internal LabelStylesRoot(Database db) { PointLabelStyles = new PointLabelStylesRoot(db); }
        public PointLabelStylesRoot PointLabelStyles { get; }
    }

    public class StylesRoot
    {
        internal StylesRoot(Database db)
        {
            FeatureLineStyles = new StyleCollectionBase(db, "AECC_FEATURELINE_STYLES");
            PointStyles = new PointStyleCollection(db);
            LabelStyles = new LabelStylesRoot(db);
        }

        public StyleCollectionBase FeatureLineStyles { get; }
        public PointStyleCollection PointStyles { get; }
        public LabelStylesRoot LabelStyles { get; }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    #region Sites

    public class Site : DBObject
    {
        public string Name { get; set; } = "";

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return CivilDocument.CivilDictionary(db, "AECC_SITES"); }
        internal override void WriteFields(DrawingRecord record) { record.Set("name", Name); }
        internal override void ReadFields(DrawingRecord record) { Name = record.Get("name"); }

        public static ObjectId Create(CivilDocument document, string name)
        {
            return CivilDocument.CivilDictionary(document.Database, "AECC_SITES").SetAt(name, new Site { Name = name });
        }

        /// <summary>
        /// Both of these always return an empty collection in this stub. Civil 3D returns the ids
        /// of the alignments and parcels that belong to the site.
        /// </summary>
        public ObjectIdCollection GetAlignmentIds() { return new ObjectIdCollection(); }
        public ObjectIdCollection GetParcelIds() { return new ObjectIdCollection(); }

        public ObjectIdCollection GetFeatureLineIds()
        {
            return new ObjectIdCollection(Database.ModelSpace.Entities.OfType<FeatureLine>().Where(f => !f.IsErased && f.SiteId == ObjectId).Select(f => f.ObjectId).ToArray());
        }
    }

    #endregion

    #region Feature lines

    /// <summary>The civil linear features (feature lines, survey figures): a named curve with a style.</summary>
    public abstract class Feature : Curve
    {
        public string Name { get; set; } = "";
        public ObjectId StyleId { get; set; }
    }

    /// <summary>A 3d line of points with a style, in a site (or siteless). Drawing file: name, style, site, vertices=x,y,z;...</summary>
    public class FeatureLine : Feature
    {
        internal readonly List<Point3d> Points = new List<Point3d>();

        public string Description { get; set; } = "";
        public ObjectId SiteId { get; set; }
        public string StyleName => (StyleId.Target as Styles.StyleBase)?.Name ?? "";
        internal override IList<Point3d> Vertices => Points;

        /// <summary>Points are found on a feature line in plan.</summary>
        internal override bool PlanParameters => true;

        /// <summary>A new 3d polyline through the feature line's points (not in a drawing).</summary>
        public Curve BaseCurve => new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(Points.ToArray()), false);

        public double Length2D => Enumerable.Range(1, Math.Max(0, Points.Count - 1)).Sum(i => Math.Sqrt(Math.Pow(Points[i].X - Points[i - 1].X, 2) + Math.Pow(Points[i].Y - Points[i - 1].Y, 2)));
        public double Length3D => GetDistanceAtParameter(EndParam);
        public double MaxElevation => Points.Count == 0 ? 0 : Points.Max(p => p.Z);
        public double MinElevation => Points.Count == 0 ? 0 : Points.Min(p => p.Z);
        public double MaxGrade => Grades().DefaultIfEmpty(0).Max();
        public double MinGrade => Grades().DefaultIfEmpty(0).Min();

        private IEnumerable<double> Grades()
        {
            for (int i = 1; i < Points.Count; i++)
            {
                double run = Math.Sqrt(Math.Pow(Points[i].X - Points[i - 1].X, 2) + Math.Pow(Points[i].Y - Points[i - 1].Y, 2));
                if (run > 0) yield return (Points[i].Z - Points[i - 1].Z) / run;
            }
        }

        public static ObjectId Create(string name, ObjectId curveId) { return Create(name, curveId, ObjectId.Null); }

        public static ObjectId Create(string name, ObjectId curveId, ObjectId siteId)
        {
            var curve = (Curve)curveId.Target;
            var fl = new FeatureLine { Name = name, SiteId = siteId, Layer = curve.Layer };
            fl.Points.AddRange(curve.Vertices);
            return curve.Database.ModelSpace.AppendEntity(fl);
        }

        /// <summary>Every vertex is a PI point; no elevation points are held.</summary>
        public Point3dCollection GetPoints(FeatureLinePointType type)
        {
            // This stub never holds elevation points, so ElevationPoint gives an empty collection
            // and AllPoints gives the same points as PIPoint. In Civil 3D a feature line can carry
            // elevation points between its PIs, and ElevationPoint and AllPoints return them.
            return new Point3dCollection(type == FeatureLinePointType.ElevationPoint ? new Point3d[0] : Points.ToArray());
        }

        public void SetPointElevation(int index, double elevation)
        {
            Points[index] = new Point3d(Points[index].X, Points[index].Y, elevation);
        }

        /// <summary>
        /// Does nothing in this stub. Civil 3D removes the elevation point at the given location.
        /// </summary>
        public void DeleteElevationPoint(Point3d point) { }

        /// <summary>Adds the point as a vertex where it lies on the line.</summary>
        public void InsertElevationPoint(Point3d point)
        {
            // The point is inserted as a new PI vertex after the start of the segment it lies on,
            // so it then appears in GetPoints(PIPoint). Civil 3D instead adds an elevation point,
            // which is not a PI.
            int i = (int)Math.Floor(GetParameterAtPoint(point));
            if (i + 1 < Points.Count && Points[i] != point) Points.Insert(i + 1, point);
        }

        /// <summary>
        /// Always 0 in this stub, so every segment is straight. In Civil 3D a feature line can have
        /// arc segments, and this returns the bulge of the segment at that index.
        /// </summary>
        public double GetBulge(int index) { return 0.0; }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.SetId("style", StyleId);
            record.SetId("site", SiteId);
            WriteVertices(record);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            StyleId = record.GetId("style");
            SiteId = record.GetId("site");
            Points.AddRange(ReadVertices(record));
        }
    }

    #endregion

    #region Point description keys

    /// <summary>A description key: a code (with * wildcards) matched to raw descriptions. Drawing file: code, set (owner key set).</summary>
    public class PointDescriptionKey : DBObject
    {
        public string Code { get; set; } = "";
        public ObjectId StyleId { get; set; }
        public ObjectId LabelStyleId { get; set; }
        public string Format { get; set; } = "$*";
        public string Layer { get; set; } = "";
        public bool ApplyStyleId { get; set; }
        public bool ApplyLabelStyleId { get; set; }
        public bool ApplyLayerId { get; set; }
        public ObjectId LayerId => Layer.Length > 0 && ((LayerTable)Database.LayerTableId.Target).Has(Layer) ? ((LayerTable)Database.LayerTableId.Target)[Layer] : ObjectId.Null;

        internal override string DefaultKey => Code;
        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("code", Code);
            record.SetId("style", StyleId);
            record.SetId("labelstyle", LabelStyleId);
            record.Set("format", Format);
            record.Set("keylayer", Layer);
            record.Set("apply", (ApplyStyleId ? "S" : "") + (ApplyLabelStyleId ? "L" : "") + (ApplyLayerId ? "Y" : ""));
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Code = record.Get("code");
            StyleId = record.GetId("style");
            LabelStyleId = record.GetId("labelstyle");
            Format = record.Get("format", "$*");
            Layer = record.Get("keylayer");
            string apply = record.Get("apply");
            ApplyStyleId = apply.Contains("S");
            ApplyLabelStyleId = apply.Contains("L");
            ApplyLayerId = apply.Contains("Y");
        }
    }

    /// <summary>A named set of description keys (a dictionary of them by code).</summary>
    public class PointDescriptionKeySet : DBDictionary
    {
        public string Name { get; set; } = "";

        public ObjectId this[string code] => GetAt(code);
        public ObjectIdCollection GetPointDescriptionKeyIds() { return new ObjectIdCollection(this.Select(e => e.Value).ToArray()); }

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return CivilDocument.CivilDictionary(db, PointDescriptionKeySetCollection.Key); }
        internal override void WriteFields(DrawingRecord record) { record.Set("name", Name); }
        internal override void ReadFields(DrawingRecord record) { Name = record.Get("name"); }
    }

    public class PointDescriptionKeySetCollection : IEnumerable<ObjectId>
    {
        internal const string Key = "AECC_POINT_DESCRIPTION_KEY_SETS";
        private readonly DBDictionary _sets;

        private PointDescriptionKeySetCollection(Database db) { _sets = CivilDocument.CivilDictionary(db, Key); }

        public static PointDescriptionKeySetCollection GetPointDescriptionKeySets(Database database) { return new PointDescriptionKeySetCollection(database); }

        public int Count => _sets.Count;
        public bool Contains(string name) { return _sets.Contains(name); }
        public ObjectId this[string name] => _sets.GetAt(name);
        public IEnumerator<ObjectId> GetEnumerator() { return _sets.Select(e => e.Value).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    #endregion

    #region Point group queries

    public abstract class PointGroupQuery
    {
        public abstract string QueryString { get; }
    }

    /// <summary>Point numbers ("1-5,9"), names and raw descriptions ("TREE*,POLE") to include.</summary>
    public class StandardPointGroupQuery : PointGroupQuery
    {
        public string IncludeNumbers { get; set; } = "";
        public string IncludeNames { get; set; } = "";
        public string IncludeRawDescriptions { get; set; } = "";

        public override string QueryString
        {
            get
            {
                var parts = new List<string>();
                if (IncludeNumbers.Length > 0) parts.Add("PointNumber='" + IncludeNumbers + "'");
                if (IncludeNames.Length > 0) parts.Add("Name='" + IncludeNames + "'");
                if (IncludeRawDescriptions.Length > 0) parts.Add("RawDescription='" + IncludeRawDescriptions + "'");
                return string.Join(" OR ", parts);
            }
        }
    }

    #endregion
}
