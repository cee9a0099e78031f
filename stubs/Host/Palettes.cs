// Stand-in for the CAD host: Autodesk.AutoCAD.Windows palette sets (the docking windows that hold
// the plug-ins' controls). Nothing is drawn: a palette set keeps its controls and whether it shows.
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Windows
{
    public class PaletteSet
    {
        private readonly List<object> _palettes = new List<object>();

        public PaletteSet(string name) { Name = name; }

        public string Name { get; }
        public bool Visible { get; set; }

        public void AddVisual(string name, System.Windows.Media.Visual control) { _palettes.Add(control); }
    }
}
