// Stand-in for the CAD host: Autodesk.AutoCAD.Windows palette sets (the docking windows that hold
// the plug-ins' controls). Nothing is drawn: a palette set keeps whether it shows.
namespace Autodesk.AutoCAD.Windows
{
    public class PaletteSet
    {
        public PaletteSet(string name) { Name = name; }

        public string Name { get; }
        public bool Visible { get; set; }

        public void AddVisual(string name, System.Windows.Media.Visual control) { }
    }
}
