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

        /// <summary>The bitmap's pixels as the host's images hold them.</summary>
        public static GraphicsInterface.ImageBGRA32 ConvertBitmapToAcGiImageBGRA32(System.Drawing.Bitmap bitmap)
        {
            var pixels = new byte[bitmap.Width * bitmap.Height * 4];
            for (int y = 0, i = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++, i += 4)
                {
                    System.Drawing.Color c = bitmap.GetPixel(x, y);
                    pixels[i] = c.B;
                    pixels[i + 1] = c.G;
                    pixels[i + 2] = c.R;
                    pixels[i + 3] = c.A;
                }
            }
            return new GraphicsInterface.ImageBGRA32(bitmap.Width, bitmap.Height, pixels);
        }
    }
}
