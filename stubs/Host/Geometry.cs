// Stand-in for the CAD host: Autodesk.AutoCAD.Geometry (points and vectors).
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d other) { return (other - this).Length; }
        public Point3d TransformBy(Matrix3d transform) { return transform.Apply(this); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        /// <summary>
        /// Compares coordinates exactly, unlike the host, whose == allows for Tolerance.Global.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) { return a.Equals(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.Equals(b); }
        public bool Equals(Point3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Point3d p && Equals(p); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public Vector3d GetNormal() { double l = Length; return new Vector3d(X / l, Y / l, Z / l); }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector3d TransformBy(Matrix3d transform) { return new Point3d(X, Y, Z).TransformBy(transform) - Point3d.Origin.TransformBy(transform); }
    }
}
