// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices views and sub-entity paths.
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public double ViewTwist { get; set; }
    }

    public enum SubentityType { Null = 0 }

    public struct SubentityId
    {
        /// <summary>
        /// The index is dropped and only the type kept; AutoCAD's SubentityId keeps the index too,
        /// as IndexPtr.
        /// </summary>
        public SubentityId(SubentityType type, IntPtr index) { Type = type; }
        public SubentityType Type { get; }
    }

    public struct FullSubentityPath
    {
        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId) { ObjectIds = objectIds; }
        public ObjectId[] ObjectIds { get; }
        public ObjectId[] GetObjectIds() { return ObjectIds; }
        public static FullSubentityPath Null => default(FullSubentityPath);

        public static bool operator ==(FullSubentityPath a, FullSubentityPath b) { return a.Equals(b); }
        public static bool operator !=(FullSubentityPath a, FullSubentityPath b) { return !a.Equals(b); }
        public override bool Equals(object obj) { return obj is FullSubentityPath p && ReferenceEquals(p.ObjectIds, ObjectIds); }
        public override int GetHashCode() { return ObjectIds == null ? 0 : ObjectIds.GetHashCode(); }
    }

    public class PolylineVertex3d : Entity
    {
        public Point3d Position { get; set; }
    }

    public class Vertex2d : Entity
    {
        public Point3d Position { get; set; }
    }
}
