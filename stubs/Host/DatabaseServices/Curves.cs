// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices curves (lines, polylines, 3d
// polylines, circles) and points. A curve is held as its vertices; the parameter of a point is the vertex
// index plus the fraction along the segment, and arcs of polylines are held as bulges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType { Line = 0, Arc = 1, Empty = 4 }

    public enum Intersect { OnBothOperands = 0 }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            bool empty = MinPoint == Point3d.Origin && MaxPoint == Point3d.Origin;
            MinPoint = empty ? p : new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = empty ? p : new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d other) { AddPoint(other.MinPoint); AddPoint(other.MaxPoint); }

        public void TransformBy(Matrix3d transform)
        {
            Point3d a = MinPoint.TransformBy(transform), b = MaxPoint.TransformBy(transform);
            MinPoint = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            MaxPoint = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }
    }

    public abstract class Curve : Entity
    {
        /// <summary>The vertices the curve runs through, in order.</summary>
        internal abstract IList<Point3d> Vertices { get; }
        internal virtual bool IsClosedLoop => false;

        /// <summary>True when points are found on the curve in plan (their elevation not compared).</summary>
        internal virtual bool PlanParameters => false;

        private IList<Point3d> Path
        {
            get
            {
                var pts = Vertices.ToList();
                if (IsClosedLoop && pts.Count > 1) pts.Add(pts[0]);
                return pts;
            }
        }

        public Point3d StartPoint => Path.Count == 0 ? Point3d.Origin : Path[0];
        public Point3d EndPoint => Path.Count == 0 ? Point3d.Origin : Path[Path.Count - 1];
        public double StartParam => 0;
        public double EndParam => Math.Max(0, Path.Count - 1);
        public bool Closed => IsClosedLoop;

        /// <summary>Plan area of the closed outline (shoelace), positive.</summary>
        public double Area
        {
            get
            {
                var p = Vertices;
                double a = 0;
                for (int i = 0; i < p.Count; i++) a += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
                return Math.Abs(a) / 2;
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                var e = new Extents3d();
                foreach (Point3d p in Path) e.AddPoint(p);
                return e;
            }
        }

        public Point3d GetPointAtParameter(double value)
        {
            var p = Path;
            if (p.Count == 0) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            int i = (int)Math.Floor(value);
            if (i < 0 || value > p.Count - 1 + 1e-9) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Parameter out of range");
            if (i >= p.Count - 1) return p[p.Count - 1];
            double f = value - i;
            return p[i] + new Vector3d((p[i + 1].X - p[i].X) * f, (p[i + 1].Y - p[i].Y) * f, (p[i + 1].Z - p[i].Z) * f);
        }

        public double GetParameterAtPoint(Point3d point)
        {
            var p = Path;
            Func<Point3d, Point3d, double> distance = PlanParameters ? (Func<Point3d, Point3d, double>)((a, b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y))) : (a, b) => a.DistanceTo(b);
            for (int i = 0; i + 1 < p.Count; i++)
            {
                double len = distance(p[i], p[i + 1]);
                if (len == 0) continue;
                double f = distance(p[i], point) / len;
                if (Math.Abs(distance(p[i], point) + distance(point, p[i + 1]) - len) < 1e-6) return i + f;
            }
            throw new Runtime.Exception(Runtime.ErrorStatus.PointNotOnEntity);
        }

        /// <summary>
        /// Where the two curves cross, projected onto the plane (taken as the plan): the points
        /// on this curve, at its elevation.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // Only curves are intersected in this stub; any other entity adds no points. The
            // intersect type, plane and markers are ignored, and the test is always made in X and
            // Y.
            if (!(entityPointer is Curve other)) return;
            IList<Point3d> a = Path, b = other.Path;
            for (int i = 0; i + 1 < a.Count; i++)
            {
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    double dx = a[i + 1].X - a[i].X, dy = a[i + 1].Y - a[i].Y, ex = b[j + 1].X - b[j].X, ey = b[j + 1].Y - b[j].Y;
                    double den = dx * ey - dy * ex;
                    if (Math.Abs(den) < 1e-12) continue;
                    double t = ((b[j].X - a[i].X) * ey - (b[j].Y - a[i].Y) * ex) / den, u = ((b[j].X - a[i].X) * dy - (b[j].Y - a[i].Y) * dx) / den;
                    if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9) continue;
                    Point3d pt = GetPointAtParameter(i + Math.Min(1, Math.Max(0, t)));
                    if (!points.Contains(pt)) points.Add(pt);
                }
            }
        }

        /// <summary>The pieces of the curve between the given points on it, from start to end, as new curves of its kind.</summary>
        public DBObjectCollection GetSplitCurves(Point3dCollection points)
        {
            var p = Path;
            var bounds = new[] { 0.0 }.Concat(points.Select(GetParameterAtPoint).Where(x => x > 0 && x < EndParam).Distinct().OrderBy(x => x)).Concat(new[] { EndParam }).ToList();
            var pieces = new DBObjectCollection();
            for (int k = 0; k + 1 < bounds.Count; k++)
            {
                var pts = new List<Point3d> { GetPointAtParameter(bounds[k]) };
                for (int v = (int)Math.Floor(bounds[k]) + 1; v < bounds[k + 1]; v++) pts.Add(p[v]);
                pts.Add(GetPointAtParameter(bounds[k + 1]));
                Curve piece = MakePiece(pts, bounds[k]);
                piece.Layer = Layer;
                pieces.Add(piece);
            }
            return pieces;
        }

        /// <summary>A new curve of this kind through the points; the first lies at the parameter given.</summary>
        internal virtual Curve MakePiece(List<Point3d> points, double startParameter)
        {
            // Curves that do not override this, such as Circle, split into 3d polylines here.
            // AutoCAD gives pieces of the curve's own kind, for example arcs for a circle.
            return new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(points.ToArray()), false);
        }

        public double GetDistanceAtParameter(double value)
        {
            var p = Path;
            double d = 0;
            int i = 0;
            for (; i + 1 < p.Count && i + 1 <= value; i++) d += p[i].DistanceTo(p[i + 1]);
            if (i + 1 < p.Count) d += p[i].DistanceTo(p[i + 1]) * (value - i);
            return d;
        }

        public double GetParameterAtDistance(double dist)
        {
            var p = Path;
            double d = 0;
            for (int i = 0; i + 1 < p.Count; i++)
            {
                double len = p[i].DistanceTo(p[i + 1]);
                if (d + len >= dist - 1e-12) return i + (len == 0 ? 0 : (dist - d) / len);
                d += len;
            }
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Distance past the end");
        }

        public Point3d GetPointAtDist(double dist) { return GetPointAtParameter(GetParameterAtDistance(dist)); }
        public double GetDistAtPoint(Point3d point) { return GetDistanceAtParameter(GetParameterAtPoint(point)); }

        /// <summary>
        /// The extend flag is ignored, so the result always lies on the curve itself. AutoCAD
        /// extends the curve first when extend is true.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d point, bool extend)
        {
            var p = Path;
            Point3d best = StartPoint;
            double bestDist = double.MaxValue;
            for (int i = 0; i + 1 < p.Count; i++)
            {
                Vector3d seg = p[i + 1] - p[i], rel = point - p[i];
                double len2 = seg.X * seg.X + seg.Y * seg.Y + seg.Z * seg.Z;
                double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (rel.X * seg.X + rel.Y * seg.Y + rel.Z * seg.Z) / len2));
                Point3d c = p[i] + new Vector3d(seg.X * t, seg.Y * t, seg.Z * t);
                if (c.DistanceTo(point) < bestDist) { bestDist = c.DistanceTo(point); best = c; }
            }
            return best;
        }

        /// <summary>Closest point seen along a direction: the plan-closest point when the direction is the view's Z.</summary>
        public Point3d GetClosestPointTo(Point3d point, Vector3d direction, bool extend)
        {
            // The direction and extend arguments are ignored. The search is always made in plan,
            // by flattening the path to zero elevation, whatever direction is passed.
            var flat = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(Path.Select(q => new Point3d(q.X, q.Y, 0)).ToArray()), false);
            Point3d planPoint = flat.GetClosestPointTo(new Point3d(point.X, point.Y, 0), extend);
            return GetPointAtParameter(flat.GetParameterAtPoint(planPoint));
        }

        /// <summary>The curve projected onto a plane along a direction (here: onto a horizontal plane through its origin).</summary>
        public Curve GetProjectedCurve(Plane plane, Vector3d direction)
        {
            return new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(Vertices.Select(q => new Point3d(q.X, q.Y, plane.PointOnPlane.Z)).ToArray()), IsClosedLoop) { Layer = Layer };
        }

        internal void WriteVertices(DrawingRecord record) { record.Set("vertices", string.Join(";", Vertices.Select(DrawingRecord.FormatPoint))); }

        internal static IEnumerable<Point3d> ReadVertices(DrawingRecord record)
        {
            return record.Get("vertices").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(DrawingRecord.ParsePoint);
        }
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { Start = start; End = end; }
        internal Point3d Start { get; set; }
        internal Point3d End { get; set; }
        /// <summary>
        /// A line's parameter runs from 0 at Start to 1 at End here. In AutoCAD a line's parameter
        /// runs from 0 to the line's length.
        /// </summary>
        internal override IList<Point3d> Vertices => new[] { Start, End };
        internal override Curve MakePiece(List<Point3d> points, double startParameter) { return new Line(points[0], points[points.Count - 1]); }
        internal override void TransformGeometry(Matrix3d transform) { Start = Start.TransformBy(transform); End = End.TransformBy(transform); }
        public double Length => Start.DistanceTo(End);
        public Extents3d? Bounds => GeometricExtents;
        internal override void WriteFields(DrawingRecord record) { record.SetPoint("start", Start); record.SetPoint("end", End); }
        internal override void ReadFields(DrawingRecord record) { Start = record.GetPoint("start"); End = record.GetPoint("end"); }
    }

    /// <summary>A plan polyline at an elevation; a bulge (tan of a quarter of the arc angle) makes a segment an arc.</summary>
    public class Polyline : Curve
    {
        internal readonly List<Point2d> Points = new List<Point2d>();
        internal readonly List<double> Bulges = new List<double>();

        public Polyline() { }
        public Polyline(int vertices) { }

        public double Elevation { get; set; }
        public new bool Closed { get; set; }
        public int NumberOfVertices => Points.Count;
        public double Length => GetDistanceAtParameter(EndParam);
        internal override bool IsClosedLoop => Closed;
        /// <summary>
        /// Points, parameters, distances, Length, Area and extents all follow the straight chords
        /// between vertices, and bulges are ignored. For example, a half-circle segment of bulge 1
        /// on a chord of 2 measures 2 here, not π as in AutoCAD.
        /// </summary>
        internal override IList<Point3d> Vertices => Points.Select(p => new Point3d(p.X, p.Y, Elevation)).ToList();

        /// <summary>Takes the vertices, bulges and elevation of an old-style 2d polyline.</summary>
        public void ConvertFrom(Entity entity, bool transferId)
        {
            var source = (Polyline)entity;
            Points.Clear();
            Bulges.Clear();
            Points.AddRange(source.Points);
            Bulges.AddRange(source.Bulges);
            Elevation = source.Elevation;
            Closed = source.Closed;
            Layer = source.Layer;
        }

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            Points.Insert(index, point);
            Bulges.Insert(index, bulge);
        }

        public void SetPointAt(int index, Point2d point) { Points[index] = point; }

        public void RemoveVertexAt(int index)
        {
            Points.RemoveAt(index);
            Bulges.RemoveAt(index);
        }

        public double GetBulgeAt(int index) { return Bulges[index]; }
        /// <summary>
        /// Widths are not kept, since AddVertexAt drops them. Both width getters always return 0,
        /// where AutoCAD returns the stored widths.
        /// </summary>
        public double GetStartWidthAt(int index) { return 0.0; }
        public double GetEndWidthAt(int index) { return 0.0; }
        public Point2d GetPoint2dAt(int index) { return Points[index]; }
        public Point3d GetPoint3dAt(int index) { return Vertices[index]; }

        /// <summary>A piece keeps the bulges of the whole segments it holds; a cut segment becomes straight.</summary>
        internal override Curve MakePiece(List<Point3d> points, double startParameter)
        {
            var piece = new Polyline { Elevation = Elevation };
            for (int i = 0; i < points.Count; i++)
            {
                double parameter = i == 0 ? startParameter : Math.Floor(startParameter) + i;
                bool wholeSegment = parameter == Math.Floor(parameter) && i + 1 < points.Count - 1 && (int)parameter < Bulges.Count;
                piece.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), wholeSegment ? Bulges[(int)parameter] : 0, 0, 0);
            }
            return piece;
        }

        public SegmentType GetSegmentType(int index)
        {
            if (index >= Points.Count - (Closed ? 0 : 1)) return SegmentType.Empty;
            return Bulges[index] != 0 ? SegmentType.Arc : SegmentType.Line;
        }

        public LineSegment3d GetLineSegmentAt(int index) { return new LineSegment3d(GetPointAtParameter(index), GetPointAtParameter(index + 1)); }

        public CircularArc3d GetArcSegmentAt(int index)
        {
            Point3d a = GetPointAtParameter(index), b = GetPointAtParameter(index + 1);
            double bulge = Bulges[index];
            // The arc's middle lies at the sagitta (bulge times half the chord) to the right of a-to-b for a positive (counter-clockwise) bulge.
            double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2, dx = b.X - a.X, dy = b.Y - a.Y, s = bulge / 2;
            var mid = new Point3d(mx + dy * s, my - dx * s, a.Z);
            return new CircularArc3d(a, mid, b);
        }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("vertices", string.Join(";", Points.Select((p, i) => DrawingRecord.Format(p.X) + "," + DrawingRecord.Format(p.Y) + "," + DrawingRecord.Format(Bulges[i]))));
            record.SetDouble("elevation", Elevation);
            record.Set("closed", Closed.ToString());
        }

        internal override void ReadFields(DrawingRecord record)
        {
            foreach (string v in record.Get("vertices").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double[] d = v.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                AddVertexAt(Points.Count, new Point2d(d[0], d[1]), d.Length > 2 ? d[2] : 0, 0, 0);
            }
            Elevation = record.GetDouble("elevation");
            Closed = record.GetBool("closed");
        }
    }

    /// <summary>An old-style 2d polyline; held like a lightweight one.</summary>
    public class Polyline2d : Polyline
    {
        public object Clone()
        {
            var copy = new Polyline2d { Elevation = Elevation, Closed = Closed, Layer = Layer };
            copy.Points.AddRange(Points);
            copy.Bulges.AddRange(Bulges);
            return copy;
        }
    }

    public class Circle : Curve
    {
        /// <summary>
        /// The normal is ignored, so the circle always lies in a plane parallel to XY through its
        /// center. AutoCAD keeps the given normal.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }

        /// <summary>Held as 64 vertices around the center.</summary>
        internal override IList<Point3d> Vertices => Enumerable.Range(0, 64).Select(i => new Point3d(Center.X + Radius * Math.Cos(i * Math.PI / 32), Center.Y + Radius * Math.Sin(i * Math.PI / 32), Center.Z)).ToList();
        internal override bool IsClosedLoop => true;
    }

    public enum Poly3dType { SimplePoly = 0 }

    public class Polyline3d : Curve, IEnumerable<ObjectId>
    {
        internal readonly List<Point3d> Points = new List<Point3d>();
        private readonly List<PolylineVertex3d> _vertices = new List<PolylineVertex3d>();

        /// <summary>The vertex objects (owned by the polyline), made from its points when first asked for.</summary>
        public IEnumerator<ObjectId> GetEnumerator()
        {
            while (_vertices.Count < Points.Count) _vertices.Add(new PolylineVertex3d());
            for (int i = 0; i < Points.Count; i++)
            {
                _vertices[i].Position = Points[i];
                Database.AddObject(_vertices[i], this);
            }
            return _vertices.Take(Points.Count).Select(v => v.ObjectId).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public Polyline3d() { }

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            Points.AddRange(vertices);
            Closed = closed;
        }

        public new bool Closed { get; set; }
        public Poly3dType PolyType { get; set; }
        public double Length => GetDistanceAtParameter(EndParam);
        internal override bool IsClosedLoop => Closed;
        internal override IList<Point3d> Vertices => Points;

        internal override void WriteFields(DrawingRecord record) { WriteVertices(record); record.Set("closed", Closed.ToString()); }
        internal override void ReadFields(DrawingRecord record) { Points.AddRange(ReadVertices(record)); Closed = record.GetBool("closed"); }
    }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get; set; }

        public override Extents3d GeometricExtents => new Extents3d(Position, Position);

        internal override void WriteFields(DrawingRecord record) { record.SetPoint("position", Position); }
        internal override void ReadFields(DrawingRecord record) { Position = record.GetPoint("position"); }
    }
}
