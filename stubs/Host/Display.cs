// Stand-in for the CAD host: the display. Transient graphics
// (Autodesk.AutoCAD.GraphicsInterface.TransientManager), viewport numbers and object collections. Nothing is drawn: the transient
// manager keeps what it shows and the editor keeps its view.
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>Viewport numbers; an empty collection means every viewport.</summary>
    public class IntegerCollection : List<int> { }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class DBObjectCollection : IEnumerable<DBObject>
    {
        private readonly List<DBObject> _objects = new List<DBObject>();
        public int Count => _objects.Count;
        public int Add(DBObject value) { _objects.Add(value); return _objects.Count - 1; }
        public bool Contains(DBObject value) { return _objects.Contains(value); }
        public void Remove(DBObject value) { _objects.Remove(value); }
        public void Clear() { _objects.Clear(); }
        public IEnumerator<DBObject> GetEnumerator() { return _objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum TransientDrawingMode
    {
        Highlight = 2
    }

    /// <summary>Temporary graphics drawn over the drawing and never saved with it.</summary>
    public class TransientManager
    {
        private readonly List<DBObject> _transients = new List<DBObject>();

        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        /// <summary>Host side: what is shown now.</summary>
        public IReadOnlyList<DBObject> Transients => _transients;

        public bool AddTransient(DBObject drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            _transients.Add(drawable);
            return true;
        }

        public bool EraseTransient(DBObject drawable, IntegerCollection viewportNumbers)
        {
            return _transients.Remove(drawable);
        }
    }
}
