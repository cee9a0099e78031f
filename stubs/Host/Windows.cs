// Stand-in for the CAD host: Autodesk.AutoCAD.Windows.Data (content previews). No previews are
// drawn: a block has no thumbnail.
namespace Autodesk.AutoCAD.Windows.Data
{
    public static class CMLContentSearchPreviews
    {
        public static object GetBlockTRThumbnail(DatabaseServices.BlockTableRecord btr) { return null; }
    }
}
