// Stand-in for the CAD host: the display. The current view (Editor.GetCurrentView/SetCurrentView),
// transient graphics (Autodesk.AutoCAD.GraphicsInterface.TransientManager), colours, line weights,
// circles and object collections, and the working database. Nothing is drawn: the transient
// manager keeps what it shows and the editor keeps its view.
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>Viewport numbers; an empty collection means every viewport.</summary>
    public class IntegerCollection : List<int> { }
}

namespace Autodesk.AutoCAD.Colors
{
    public class Color
    {
        private Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public static Color FromRgb(byte red, byte green, byte blue) { return new Color(red, green, blue); }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLayer = -1,
        LineWeight050 = 50
    }

    public static class HostApplicationServices
    {
        /// <summary>The database commands work on: the active document's.</summary>
        public static Database WorkingDatabase => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
    }

    public class Circle : Entity
    {
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Colors.Color Color { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
    }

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

    /// <summary>A view: its centre and size in drawing units.</summary>
    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum TransientDrawingMode
    {
        Main = 0,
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
