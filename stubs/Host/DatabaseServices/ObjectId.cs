// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices object ids, handles and id collections.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// ForRead = 0 and ForWrite = 1 match AutoCAD, but AutoCAD's OpenMode also has ForNotify, which
    /// this stub lacks.
    /// </summary>
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    /// <summary>A drawing-wide object number, written as hexadecimal.</summary>
    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is Handle h && Equals(h); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString("X"); }
        public static bool operator ==(Handle a, Handle b) { return a.Equals(b); }
        public static bool operator !=(Handle a, Handle b) { return !a.Equals(b); }
    }

    /// <summary>Refers to an object of a database; two ids are equal when they refer to the same object.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject target) { Target = target; }

        /// <summary>The id behind a native pointer (OldIdPtr), as the COM side hands ids over.</summary>
        public ObjectId(IntPtr oldId) { Target = (DBObject)System.Runtime.InteropServices.GCHandle.FromIntPtr(oldId).Target; }
        /// <summary>
        /// Each read allocates a new weak GCHandle, so two reads for one object differ, while in
        /// AutoCAD this is the object's fixed native id.
        /// </summary>
        public IntPtr OldIdPtr => System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(Target, System.Runtime.InteropServices.GCHandleType.Weak));
        internal DBObject Target { get; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => Target == null;
        public bool IsValid => Target != null && Target.Database != null;
        public bool IsErased => Target != null && Target.IsErased;
        public Handle Handle => Target == null ? new Handle(0) : Target.Handle;
        public Database Database => Target?.Database;
        public RXClass ObjectClass => Target == null ? null : RXClass.GetClass(Target.GetType());

        /// <summary>Opens the object through the database's top transaction.</summary>
        public DBObject GetObject(OpenMode mode) { return GetObject(mode, false); }

        /// <summary>
        /// forceOpenOnLockedLayer is dropped here; in AutoCAD it lets an entity on a locked layer
        /// open for write.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return GetObject(mode, openErased); }

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            if (Target == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            Transaction tr = Target.Database.TransactionManager.TopTransaction;
            if (tr == null) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return tr.GetObject(this, mode, openErased);
        }

        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
        public bool Equals(ObjectId other) { return ReferenceEquals(Target, other.Target); }
        public override bool Equals(object obj) { return obj is ObjectId id && Equals(id); }
        public override int GetHashCode() { return Target == null ? 0 : Target.GetHashCode(); }
        /// <summary>
        /// Shows the hexadecimal handle, e.g. (2A), where AutoCAD shows the native id as a decimal
        /// number.
        /// </summary>
        public override string ToString() { return "(" + Handle + ")"; }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { _ids.AddRange(ids); }
        public int Count => _ids.Count;
        public ObjectId this[int index] { get => _ids[index]; set => _ids[index] = value; }
        public int Add(ObjectId id) { _ids.Add(id); return _ids.Count - 1; }
        public bool Contains(ObjectId id) { return _ids.Contains(id); }
        public void Clear() { _ids.Clear(); }
        public IEnumerator<ObjectId> GetEnumerator() { return _ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
