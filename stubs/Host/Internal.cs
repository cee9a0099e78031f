// Stand-in for the CAD host: Autodesk.AutoCAD.Internal.Utils (graphics flush, selection and zoom of
// the active view). There is no screen: selecting records the pick-first set, the rest do nothing.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void FlushGraphics() { }

        public static void SelectObjects(ObjectId[] ids)
        {
            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.SetImpliedSelection(ids);
        }

        public static void ZoomObjects(bool selected) { }

        /// <summary>The bitmap as the host's images hold it.</summary>
        public static GraphicsInterface.ImageBGRA32 ConvertBitmapToAcGiImageBGRA32(System.Drawing.Bitmap bitmap)
        {
            return new GraphicsInterface.ImageBGRA32(bitmap.Width, bitmap.Height);
        }
    }
}
