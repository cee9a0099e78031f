// Stand-in for the CAD host: Autodesk.AutoCAD.Colors (a color by index or by red, green and blue).
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    public class Color
    {
        private Color(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) { return new Color(colorMethod, colorIndex); }
        public static Color FromRgb(byte red, byte green, byte blue) { return new Color(ColorMethod.ByColor, 0) { Red = red, Green = green, Blue = blue }; }
    }

    /// <summary>An object's transparency (by layer when not set).</summary>
    public struct Transparency
    {
        public Transparency(byte alpha) { Alpha = alpha; }
        public byte Alpha { get; }
    }
}
