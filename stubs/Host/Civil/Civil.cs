// Stand-in for the CAD host: Autodesk.Civil.ApplicationServices (the civil application and its
// per-drawing document) and the civil objects of Autodesk.Civil.DatabaseServices that the plug-ins
// call: cogo points with user-defined properties, point groups and alignments. Alignments are given by
// their vertices; station and offset are computed from them, and points from station and offset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument => CivilDocument.GetCivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database);

        /// <summary>The survey projects (Survey.cs).</summary>
        public static SurveyProjectCollection SurveyProjects { get; } = new SurveyProjectCollection();
    }

    /// <summary>The civil side of one drawing.</summary>
    public class CivilDocument
    {
        private static readonly ConditionalWeakTable<Database, CivilDocument> Documents = new ConditionalWeakTable<Database, CivilDocument>();
        private readonly Database _db;

        private CivilDocument(Database db) { _db = db; }

        public static CivilDocument GetCivilDocument(Database db)
        {
            return db == null ? null : Documents.GetValue(db, d => new CivilDocument(d));
        }

        public SettingsRoot Settings { get; } = new SettingsRoot();
        public CogoPointCollection CogoPoints => new CogoPointCollection(_db);
        public PointGroupCollection PointGroups => new PointGroupCollection(_db);
        public UDPCollection PointUDPs => new UDPCollection(CivilDictionary(_db, CivilKeys.PointUdps).Cast<DBDictionaryEntry>().Select(e => (UDP)e.Value.Target));

        public ObjectIdCollection GetAlignmentIds() { return ModelSpaceIds<Alignment>(_db); }
        public ObjectIdCollection GetAllPointIds() { return ModelSpaceIds<CogoPoint>(_db); }
        public DatabaseServices.Styles.StylesRoot Styles => new DatabaseServices.Styles.StylesRoot(_db);
        internal Database Database => _db;

        public ObjectIdCollection GetSiteIds() { return new ObjectIdCollection(CivilDictionary(_db, "AECC_SITES").Select(e => e.Value).ToArray()); }

        public ObjectIdCollection GetSurfaceIds() { return ModelSpaceIds<Surface>(_db); }

        internal static ObjectIdCollection ModelSpaceIds<T>(Database db) where T : Entity
        {
            return new ObjectIdCollection(db.ModelSpace.Entities.Where(e => e is T && !e.IsErased).Select(e => e.ObjectId).ToArray());
        }

        /// <summary>The named-object dictionary entry that holds one kind of civil (or property-set) object, made on first use.</summary>
        internal static DBDictionary CivilDictionary(Database db, string key)
        {
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Target;
            if (nod.Contains(key)) return (DBDictionary)nod.GetAt(key).Target;
            var dict = new DBDictionary();
            nod.SetAt(key, dict);
            return dict;
        }
    }

    internal static class CivilKeys
    {
        public const string PointGroups = "AECC_POINT_GROUPS";
        public const string PointUdps = "AECC_POINT_UDPS";
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    using Autodesk.Civil.ApplicationServices;

    #region Cogo points

    public class CogoPoint : Entity
    {
        internal readonly Dictionary<string, string> UdpValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Point3d Location { get; set; }
        public double Easting { get => Location.X; set => Location = new Point3d(value, Location.Y, Location.Z); }
        public double Northing { get => Location.Y; set => Location = new Point3d(Location.X, value, Location.Z); }
        public double Elevation { get => Location.Z; set => Location = new Point3d(Location.X, Location.Y, value); }
        public uint PointNumber { get; set; }
        public string PointName { get; set; } = "";
        public string RawDescription { get; set; } = "";
        /// <summary>
        /// In this stub the full description is the raw description unchanged; in Civil 3D it is
        /// the description produced by the format of the description key that matched the point.
        /// </summary>
        public string FullDescription => RawDescription;
        public ObjectId StyleIdOverride { get; set; }
        public ObjectId LabelStyleIdOverride { get; set; }
        public string DescriptionFormat { get; set; } = "$*";
        public Point3d LabelLocation { get; set; }
        public double LabelRotation { get; set; }
        public double MarkerRotation { get; set; }
        public double ScaleXY { get; set; } = 1.0;
        public double ScaleZ { get; set; } = 1.0;
        public bool ShowToolTip { get; set; } = true;

        /// <summary>Gives the point the number, or the next free number above it when it is taken.</summary>
        public void Renumber(uint pointNumber, PointNumberResolveType resolveType)
        {
            var taken = new CogoPointCollection(Database).Where(id => id != ObjectId).Select(id => ((CogoPoint)id.Target).PointNumber).ToList();
            while (taken.Contains(pointNumber)) pointNumber++;
            PointNumber = pointNumber;
        }

        /// <summary>The override, else the primary point group's style.</summary>
        public ObjectId StyleId
        {
            get { return !StyleIdOverride.IsNull ? StyleIdOverride : (PrimaryPointGroupId.Target as PointGroup)?.PointStyleId ?? ObjectId.Null; }
            set { StyleIdOverride = value; }
        }

        public ObjectId LabelStyleId
        {
            get { return !LabelStyleIdOverride.IsNull ? LabelStyleIdOverride : (PrimaryPointGroupId.Target as PointGroup)?.PointLabelStyleId ?? ObjectId.Null; }
            set { LabelStyleIdOverride = value; }
        }

        /// <summary>The last point group (in drawing order) that holds the point.</summary>
        public ObjectId PrimaryPointGroupId => new PointGroupCollection(Database).Select(id => (PointGroup)id.Target).LastOrDefault(g => g.GetPointNumbers().Contains(PointNumber))?.ObjectId ?? ObjectId.Null;

        public void SetUDPValue(UDPString udp, string value) { UdpValues[udp.Name] = value; }
        public void SetUDPValue(UDPEnumeration udp, string value) { UdpValues[udp.Name] = value; }
        public void SetUDPValue(UDPBoolean udp, bool value) { UdpValues[udp.Name] = value.ToString(); }
        public void SetUDPValue(UDPDouble udp, double value) { UdpValues[udp.Name] = value.ToString("R", CultureInfo.InvariantCulture); }
        public void SetUDPValue(UDPInteger udp, int value) { UdpValues[udp.Name] = value.ToString(CultureInfo.InvariantCulture); }

        /// <summary>Applies the first description key (of any set) whose code matches the raw description.</summary>
        public void ApplyDescriptionKeys()
        {
            // Only the matching key's style, label style and layer are applied here, and
            // FullDescription stays the raw description; in Civil 3D a description key can also
            // set the point's full description through its format, and its scale and rotation.
            foreach (ObjectId setId in PointDescriptionKeySetCollection.GetPointDescriptionKeySets(Database))
            {
                foreach (ObjectId keyId in ((PointDescriptionKeySet)setId.Target).GetPointDescriptionKeyIds())
                {
                    var key = (PointDescriptionKey)keyId.Target;
                    if (!Regex.IsMatch(RawDescription, "^" + Regex.Escape(key.Code).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase)) continue;
                    if (key.ApplyStyleId) StyleIdOverride = key.StyleId;
                    if (key.ApplyLabelStyleId) LabelStyleIdOverride = key.LabelStyleId;
                    if (key.ApplyLayerId && !key.LayerId.IsNull) LayerId = key.LayerId;
                    return;
                }
            }
        }

        public string GetUDPValue(UDPString udp) { return Udp(udp) ?? udp.DefaultValue; }
        public bool GetUDPValue(UDPBoolean udp) { return bool.Parse(Udp(udp) ?? udp.DefaultValue.ToString()); }
        public double GetUDPValue(UDPDouble udp) { return double.Parse(Udp(udp) ?? udp.DefaultValue.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
        public int GetUDPValue(UDPInteger udp) { return int.Parse(Udp(udp) ?? udp.DefaultValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
        public string GetUDPValue(UDPEnumeration udp) { return Udp(udp) ?? udp.DefaultValue; }

        private string Udp(UDP udp) { return UdpValues.TryGetValue(udp.Name, out string value) ? value : null; }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("number", PointNumber.ToString(CultureInfo.InvariantCulture));
            record.Set("name", PointName);
            record.SetPoint("location", Location);
            record.Set("raw", RawDescription);
            if (!StyleIdOverride.IsNull) record.SetId("style", StyleIdOverride);
            if (!LabelStyleIdOverride.IsNull) record.SetId("labelstyle", LabelStyleIdOverride);
            foreach (var udp in UdpValues) record.Set("udp." + udp.Key, udp.Value);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            PointNumber = uint.Parse(record.Get("number", "0"), CultureInfo.InvariantCulture);
            PointName = record.Get("name");
            Location = record.GetPoint("location");
            RawDescription = record.Get("raw");
            StyleIdOverride = record.GetId("style");
            LabelStyleIdOverride = record.GetId("labelstyle");
            foreach (var f in record.Fields.Where(f => f.Key.StartsWith("udp."))) UdpValues[f.Key.Substring(4)] = f.Value;
        }
    }

    public enum PointNumberResolveType { IncrementToAvoidDuplicate = 0 }

    public class CogoPointCollection : IEnumerable<ObjectId>
    {
        private readonly Database _db;
        internal CogoPointCollection(Database db) { _db = db; }

        public int Count => CivilDocument.ModelSpaceIds<CogoPoint>(_db).Count;

        public bool Contains(uint pointNumber) { return this.Any(i => ((CogoPoint)i.Target).PointNumber == pointNumber); }

        /// <summary>A new point at the location with the next free point number.</summary>
        public ObjectId Add(Point3d location, bool useNextPointNumberSetting)
        {
            // The useNextPointNumberSetting argument is not read: the new point takes the highest
            // number in use plus one (points 3 and 7 give 8, an empty drawing gives 1), unlike
            // Civil 3D, where true takes the drawing's next point number setting.
            uint next = this.Select(i => ((CogoPoint)i.Target).PointNumber).DefaultIfEmpty(0u).Max() + 1;
            return _db.ModelSpace.AppendEntity(new CogoPoint { Location = location, PointNumber = next });
        }

        public ObjectId Add(Point3d location, string description, bool useNextPointNumberSetting)
        {
            ObjectId id = Add(location, useNextPointNumberSetting);
            ((CogoPoint)id.Target).RawDescription = description;
            return id;
        }

        public ObjectId GetPointByPointNumber(uint pointNumber)
        {
            ObjectId id = this.FirstOrDefault(i => ((CogoPoint)i.Target).PointNumber == pointNumber);
            if (id.IsNull) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "No point number " + pointNumber);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() { return CivilDocument.ModelSpaceIds<CogoPoint>(_db).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    #endregion

    #region User-defined properties

    /// <summary>A user-defined point property; the drawing file line names its type (UDPString, UDPDouble ...).</summary>
    public abstract class UDP : DBObject
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string ClassificationName { get; set; } = "";

        /// <summary>The typed default value of the derived property kind.</summary>
        public object DefaultValue => GetType().GetProperty("DefaultValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly).GetValue(this);

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return CivilDocument.CivilDictionary(db, CivilKeys.PointUdps); }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.Set("description", Description);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            Description = record.Get("description");
        }
    }

    public class UDPString : UDP { public new string DefaultValue { get; set; } = ""; }
    public class UDPBoolean : UDP { public new bool DefaultValue { get; set; } }
    public class UDPInteger : UDP { public new int DefaultValue { get; set; } }
    public class UDPEnumeration : UDP { public new string DefaultValue { get; set; } = ""; }

    public class UDPDouble : UDP
    {
        public new double DefaultValue { get; set; }
        public AttributeTypeInfoDoubleDataType DataType { get; set; } = AttributeTypeInfoDoubleDataType.None;

        internal override void WriteFields(DrawingRecord record)
        {
            base.WriteFields(record);
            record.Set("datatype", DataType.ToString());
        }

        internal override void ReadFields(DrawingRecord record)
        {
            base.ReadFields(record);
            DataType = (AttributeTypeInfoDoubleDataType)Enum.Parse(typeof(AttributeTypeInfoDoubleDataType), record.Get("datatype", "None"), true);
        }
    }

    public enum AttributeTypeInfoDoubleDataType
    {
        None, Angle, Area, Azimuth, Coordinate, Dimension, Direction, Distance, Elevation,
        GradeSlope, Lat, Long, Percent, Rotation, StationAny, Volume
    }

    public class UDPCollection : IEnumerable<UDP>
    {
        private readonly List<UDP> _udps;
        internal UDPCollection(IEnumerable<UDP> udps) { _udps = udps.ToList(); }
        public int Count => _udps.Count;
        public IEnumerator<UDP> GetEnumerator() { return _udps.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    #endregion

    #region Point groups

    /// <summary>
    /// A named set of points, chosen by point numbers ("1-5,9") and raw descriptions ("TREE*,POLE");
    /// "*" in numbers takes every point.
    /// </summary>
    public class PointGroup : DBObject
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string IncludeNumbers { get; set; } = "";
        public string IncludeRawDescriptions { get; set; } = "";
        public string IncludeNames { get; set; } = "";
        public ObjectId PointStyleId { get; set; }
        public ObjectId PointLabelStyleId { get; set; }

        public PointGroupQuery GetQuery()
        {
            return new StandardPointGroupQuery { IncludeNumbers = IncludeNumbers, IncludeNames = IncludeNames, IncludeRawDescriptions = IncludeRawDescriptions };
        }

        public void SetQuery(PointGroupQuery query)
        {
            var q = (StandardPointGroupQuery)query;
            IncludeNumbers = q.IncludeNumbers;
            IncludeNames = q.IncludeNames;
            IncludeRawDescriptions = q.IncludeRawDescriptions;
        }

        /// <summary>
        /// Does nothing in this stub, where GetPointNumbers works out the members from the query on
        /// every call; in Civil 3D, Update rebuilds the group's list of points after its query or
        /// the points have changed.
        /// </summary>
        public void Update() { }

        public uint[] GetPointNumbers()
        {
            return new CogoPointCollection(Database).Select(id => (CogoPoint)id.Target).Where(Includes).Select(p => p.PointNumber).OrderBy(n => n).ToArray();
        }

        private bool Includes(CogoPoint point)
        {
            foreach (string part in IncludeNumbers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()))
            {
                if (part == "*") return true;
                string[] range = part.Split('-');
                uint from = uint.Parse(range[0], CultureInfo.InvariantCulture);
                uint to = range.Length > 1 ? uint.Parse(range[1], CultureInfo.InvariantCulture) : from;
                if (point.PointNumber >= from && point.PointNumber <= to) return true;
            }
            if (IncludeNames.Split(',').Any(n => n.Trim().Length > 0 && n.Trim().Equals(point.PointName, StringComparison.OrdinalIgnoreCase))) return true;
            return IncludeRawDescriptions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(p => Regex.IsMatch(point.RawDescription, "^" + Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return CivilDocument.CivilDictionary(db, CivilKeys.PointGroups); }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.Set("description", Description);
            record.Set("numbers", IncludeNumbers);
            record.Set("descriptions", IncludeRawDescriptions);
            record.Set("names", IncludeNames);
            record.SetId("pointstyle", PointStyleId);
            record.SetId("labelstyle", PointLabelStyleId);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            Description = record.Get("description");
            IncludeNumbers = record.Get("numbers");
            IncludeRawDescriptions = record.Get("descriptions");
            IncludeNames = record.Get("names");
            PointStyleId = record.GetId("pointstyle");
            PointLabelStyleId = record.GetId("labelstyle");
        }
    }

    public class PointGroupCollection : IEnumerable<ObjectId>
    {
        private readonly Database _db;
        internal PointGroupCollection(Database db) { _db = db; }

        public bool Contains(string name) { return CivilDocument.CivilDictionary(_db, CivilKeys.PointGroups).Contains(name); }

        public ObjectId Add(string name) { return CivilDocument.CivilDictionary(_db, CivilKeys.PointGroups).SetAt(name, new PointGroup { Name = name }); }

        public ObjectId this[string name] => CivilDocument.CivilDictionary(_db, CivilKeys.PointGroups).GetAt(name);

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return CivilDocument.CivilDictionary(_db, CivilKeys.PointGroups).Select(e => e.Value).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    #endregion

    #region Alignments

    public enum AlignmentType { Centerline, Offset, CurbReturn, Rail, Miscellaneous }

    public class DesignSpeed
    {
        internal DesignSpeed(double station, double value) { Station = station; Value = value; }
        public double Station { get; }
        public double Value { get; }
    }

    public class DesignSpeedCollection : IEnumerable<DesignSpeed>
    {
        internal readonly List<DesignSpeed> Speeds = new List<DesignSpeed>();

        /// <summary>The design speed in force at the station: the last one starting at or before it.</summary>
        public DesignSpeed GetDesignSpeed(double station)
        {
            DesignSpeed speed = Speeds.Where(s => s.Station <= station).OrderBy(s => s.Station).LastOrDefault();
            if (speed == null) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotApplicable, "No design speed at station " + station);
            return speed;
        }

        public IEnumerator<DesignSpeed> GetEnumerator() { return Speeds.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A horizontal alignment made of the tangents between its vertices.</summary>
    public class Alignment : Entity
    {
        public string Name { get; set; } = "";
        public AlignmentType AlignmentType { get; set; } = AlignmentType.Centerline;
        public List<Point3d> Vertices { get; } = new List<Point3d>();
        public double StartingStation { get; set; }
        public double Length => Enumerable.Range(1, Math.Max(0, Vertices.Count - 1)).Sum(i => Plan(Vertices[i - 1], Vertices[i]));
        public double EndingStation => StartingStation + Length;
        public DesignSpeedCollection DesignSpeeds { get; } = new DesignSpeedCollection();

        /// <summary>
        /// Station and offset (right positive) of a plan point: from the nearest tangent it lies
        /// beside, or the nearest vertex whose corner it lies outside of. A point before the start or
        /// past the end throws PointNotOnEntity.
        /// </summary>
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            double best = double.MaxValue, along = 0, previousT = double.NaN, previousLength = 0;
            for (int i = 1; i < Vertices.Count; i++)
            {
                Point3d a = Vertices[i - 1], b = Vertices[i];
                double len = Plan(a, b);
                double dx = (b.X - a.X) / len, dy = (b.Y - a.Y) / len;
                double t = (easting - a.X) * dx + (northing - a.Y) * dy;
                double cross = dx * (northing - a.Y) - dy * (easting - a.X);
                bool besideTangent = t >= 0 && t <= len;
                bool outsideCorner = t < 0 && previousT > previousLength;
                double dist = besideTangent ? Math.Abs(cross) : Math.Sqrt((easting - a.X) * (easting - a.X) + (northing - a.Y) * (northing - a.Y));
                if ((besideTangent || outsideCorner) && dist < best)
                {
                    best = dist;
                    station = StartingStation + along + (besideTangent ? t : 0);
                    offset = cross > 0 ? -dist : dist;
                }
                along += len;
                previousT = t;
                previousLength = len;
            }
            if (best == double.MaxValue) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.PointNotOnEntity);
        }

        /// <summary>
        /// The plan point at a station and offset (right positive), beside the tangent the station
        /// lies on. A station before the start or past the end throws PointNotOnEntity.
        /// </summary>
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            double along = station - StartingStation;
            if (along < -1e-8 || along > Length + 1e-8) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.PointNotOnEntity);
            for (int i = 1; i < Vertices.Count; i++)
            {
                Point3d a = Vertices[i - 1], b = Vertices[i];
                double len = Plan(a, b);
                if (along <= len || i == Vertices.Count - 1)
                {
                    double dx = (b.X - a.X) / len, dy = (b.Y - a.Y) / len;
                    easting = a.X + dx * along + dy * offset;
                    northing = a.Y + dy * along - dx * offset;
                    return;
                }
                along -= len;
            }
        }

        /// <summary>Tangents only: the radius is 0 everywhere.</summary>
        public double GetInstantaneousRadius(double station) { return 0.0; }

        /// <summary>No superelevation is held: every cross slope is 0.</summary>
        public double GetCrossSlopeAtStation(double station, SuperelevationCrossSegmentType segmentType, bool allowNonExistSuperelevation) { return 0.0; }

        /// <summary>Station text, e.g. 1+023.45 in a metric drawing (0+50.00 in feet).</summary>
        public string GetStationStringWithEquations(double station)
        {
            // Station equations are not applied in this stub: the text comes from the station
            // value and the drawing units alone, whereas Civil 3D applies the alignment's station
            // equations when it formats the station here.
            bool metric = CivilApplication.ActiveDocument?.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits != DrawingUnitType.Feet;
            double unit = metric ? 1000 : 100;
            double rounded = Math.Round(Math.Abs(station), 2);
            double whole = Math.Floor(rounded / unit);
            string rest = (rounded - whole * unit).ToString(metric ? "000.00" : "00.00", CultureInfo.InvariantCulture);
            return (station < 0 ? "-" : "") + whole.ToString(CultureInfo.InvariantCulture) + "+" + rest;
        }

        private static double Plan(Point3d a, Point3d b) { return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y)); }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.Set("type", AlignmentType.ToString());
            record.SetDouble("start", StartingStation);
            record.Set("vertices", string.Join(";", Vertices.Select(DrawingRecord.FormatPoint)));
            record.Set("speeds", string.Join(";", DesignSpeeds.Select(s => DrawingRecord.Format(s.Station) + ":" + DrawingRecord.Format(s.Value))));
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            AlignmentType = (AlignmentType)Enum.Parse(typeof(AlignmentType), record.Get("type", "Centerline"), true);
            StartingStation = record.GetDouble("start");
            Vertices.AddRange(Curve.ReadVertices(record));
            foreach (string s in record.Get("speeds").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] v = s.Split(':');
                DesignSpeeds.Speeds.Add(new DesignSpeed(double.Parse(v[0], CultureInfo.InvariantCulture), double.Parse(v[1], CultureInfo.InvariantCulture)));
            }
        }
    }

    #endregion
}
