// Stand-in for the CAD host: more of Autodesk.AutoCAD.Geometry (2d points, matrices, planes,
// extents, arcs and line segments, tolerances) with plain math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double GetDistanceTo(Point2d other) { return Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y)); }
        public static Vector2d operator -(Point2d a, Point2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.X + v.X, p.Y + v.Y); }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Vector2d operator /(Vector2d v, double d) { return new Vector2d(v.X / d, v.Y / d); }
    }

    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance();
        public double EqualPoint => 1e-10;
    }

    /// <summary>A 4x4 transform (row-major), applied to points as column vectors.</summary>
    public struct Matrix3d
    {
        private readonly double[] _m;

        private Matrix3d(double[] m) { _m = m; }

        private double[] M => _m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) { return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 }); }

        /// <summary>Rotation about an axis through a point (Rodrigues).</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double len = axis.Length, x = axis.X / len, y = axis.Y / len, z = axis.Z / len, c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            });
            return Displacement(center - Point3d.Origin) * r * Displacement(Point3d.Origin - center);
        }

        /// <summary>The plane-to-world transform of a plane through the origin with this normal (arbitrary axis rule).</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            Vector3d ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0).CrossProduct(n).GetNormal() : new Vector3d(0, 0, 1).CrossProduct(n).GetNormal();
            Vector3d ay = n.CrossProduct(ax).GetNormal();
            return new Matrix3d(new double[] { ax.X, ay.X, n.X, 0, ax.Y, ay.Y, n.Y, 0, ax.Z, ay.Z, n.Z, 0, 0, 0, 0, 1 });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.M, y = b.M, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(r);
        }

        /// <summary>Inverse of a rigid (rotation and displacement) or scaling-free affine transform, by Gauss-Jordan.</summary>
        public Matrix3d Inverse()
        {
            double[] a = (double[])M.Clone(), inv = Identity.M;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                for (int k = 0; k < 4; k++) { double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t; t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t; }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }

        internal Point3d Apply(Point3d p)
        {
            double[] m = M;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7], m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal) { PointOnPlane = origin; Normal = normal.GetNormal(); }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
    }

    public class Point3dCollection : IEnumerable<Point3d>, System.IDisposable
    {
        private readonly List<Point3d> _points = new List<Point3d>();
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { _points.AddRange(points); }
        public int Count => _points.Count;
        public Point3d this[int index] { get => _points[index]; set => _points[index] = value; }
        public int Add(Point3d p) { _points.Add(p); return _points.Count - 1; }
        public bool Contains(Point3d p) { return _points.Contains(p); }
        public int IndexOf(Point3d p) { return _points.IndexOf(p); }
        public void Clear() { _points.Clear(); }
        /// <summary>
        /// Dispose does nothing here, because the points are held in a managed list and there is
        /// nothing native to release.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<Point3d> GetEnumerator() { return _points.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LineSegment3d
    {
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public double Length => StartPoint.DistanceTo(EndPoint);
    }

    /// <summary>A circular arc through three points (counter-clockwise from start to end when the middle point says so).</summary>
    public class CircularArc2d : IDisposable
    {
        public CircularArc2d(Point2d start, Point2d mid, Point2d end)
        {
            StartPoint = start;
            EndPoint = end;
            double ax = start.X, ay = start.Y, bx = mid.X, by = mid.Y, cx = end.X, cy = end.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
            double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
            Center = new Point2d(ux, uy);
            Radius = Center.GetDistanceTo(start);
            IsClockWise = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax) < 0;
        }

        public Point2d Center { get; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public double Radius { get; }
        public bool IsClockWise { get; }

        /// <summary>The swept angle from the start point to the point.</summary>
        public double GetParameterOf(Point2d point)
        {
            double a0 = Math.Atan2(StartPoint.Y - Center.Y, StartPoint.X - Center.X), a = Math.Atan2(point.Y - Center.Y, point.X - Center.X);
            double sweep = IsClockWise ? a0 - a : a - a0;
            while (sweep < 0) sweep += 2 * Math.PI;
            return sweep;
        }

        public double GetLength(double fromParameter, double toParameter) { return Math.Abs(toParameter - fromParameter) * Radius; }
        /// <summary>
        /// The tolerance argument is ignored. The length is computed exactly, as the swept angle
        /// times the radius.
        /// </summary>
        public double GetLength(double fromParameter, double toParameter, double tolerance) { return GetLength(fromParameter, toParameter); }
        public void Dispose() { }
    }

    public class CircularArc3d
    {
        private readonly CircularArc2d _arc;

        /// <summary>
        /// Only X and Y of the three points are used, so the arc and its radius come from their
        /// projection on the XY plane and Z is dropped, unlike the host's arc, which lies in the
        /// plane of the three points. GetParameterOf projects its point the same way, so a point
        /// off that plane is measured by its XY position only.
        /// </summary>
        internal CircularArc3d(Point3d start, Point3d mid, Point3d end)
        {
            _arc = new CircularArc2d(new Point2d(start.X, start.Y), new Point2d(mid.X, mid.Y), new Point2d(end.X, end.Y));
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public double Radius => _arc.Radius;
        public double GetParameterOf(Point3d point) { return _arc.GetParameterOf(new Point2d(point.X, point.Y)); }
        public double GetLength(double fromParameter, double toParameter) { return _arc.GetLength(fromParameter, toParameter); }
        public double GetLength(double fromParameter, double toParameter, double tolerance) { return _arc.GetLength(fromParameter, toParameter); }
    }
}
