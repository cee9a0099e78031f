// Stand-in for the CAD host: Autodesk.AutoCAD.Colors (a colour by its index, 0 for one given by red,
// green and blue; transparency).
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByAci = 195, None = 200 }

    public class Color
    {
        private Color(short index) { ColorIndex = index; }
        public short ColorIndex { get; }
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) { return new Color(colorIndex); }
        public static Color FromRgb(byte red, byte green, byte blue) { return new Color(0); }
    }

    /// <summary>An object's transparency (by layer when not set).</summary>
    public struct Transparency
    {
    }
}
