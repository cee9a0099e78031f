// Stand-in for the CAD host: the cursor badge (Autodesk.AutoCAD.Internal.CursorBadgeUtilities, a
// small image shown next to the cursor) and the images it shows
// (Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32). Nothing is drawn: the host keeps which images
// are on the cursor.
using System.Collections.Generic;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>An image as 32-bit blue-green-red-alpha pixels, row by row.</summary>
    public class ImageBGRA32
    {
        public ImageBGRA32(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }
        public byte[] Pixels { get; }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public class CursorBadgeUtilities
    {
        private static readonly List<ImageBGRA32> _images = new List<ImageBGRA32>();

        public bool HasSupplementalCursorImage() { return _images.Count > 0; }

        public void AddSupplementalCursorImage(ImageBGRA32 image, int priority)
        {
            if (!_images.Contains(image)) _images.Add(image);
        }

        public void RemoveSupplementalCursorImage(ImageBGRA32 image) { _images.Remove(image); }
    }
}
