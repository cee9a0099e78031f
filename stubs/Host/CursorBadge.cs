// Stand-in for the CAD host: the cursor badge (Autodesk.AutoCAD.Internal.CursorBadgeUtilities, a
// small image shown next to the cursor) and the images it shows
// (Autodesk.AutoCAD.GraphicsInterface.ImageBGRA32). Nothing is drawn: the host keeps which images
// are on the cursor.
using System.Collections.Generic;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>An image of 32-bit blue-green-red-alpha pixels (its pixels are not kept: nothing is drawn).</summary>
    public class ImageBGRA32
    {
        public ImageBGRA32(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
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
