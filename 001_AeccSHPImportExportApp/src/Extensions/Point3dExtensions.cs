using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Extensions
{
    using Autodesk.AutoCAD.EditorInput;
    using Document = Autodesk.AutoCAD.ApplicationServices.Document;

    public static class Point3dExtensions
    {
        /// <summary>
        /// Converts to point2d.
        /// </summary>
        /// <param name="pt3d">The pt3d.</param>
        /// <returns></returns>
        public static Point2d ToPoint2d(this Point3d pt3d)
        {
            // Z is dropped without any projection.
            return new Point2d(pt3d.X, pt3d.Y);
        }
        /// <summary>
        /// Converts to point3d.
        /// </summary>
        /// <param name="pt2d">The pt2d.</param>
        /// <returns></returns>
        public static Point3d ToPoint3d(this Point2d pt2d)
        {
            return new Point3d(pt2d.X, pt2d.Y, 0.0);
        }

        /// <summary>
        /// Converts to point3dzeroelev.
        /// </summary>
        /// <param name="pt3d">The pt3d.</param>
        /// <returns></returns>
        public static Point3d ToPoint3dZeroElev(this Point3d pt3d)
        {
            return new Point3d(pt3d.X, pt3d.Y, 0.0);
        }

        /// <summary>
        /// Converts to wcs.
        /// </summary>
        /// <param name="pt3d">The pt3d.</param>
        /// <returns></returns>
        public static Point3d ToWCS(this Point3d pt3d)
        {
            // Uses the active document's current UCS, so the result depends on which drawing is
            // active and needs an open document.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            
            Editor ed = doc.Editor;
            return pt3d.TransformBy(ed.CurrentUserCoordinateSystem);
        }

        /// <summary>
        /// Converts to ucs.
        /// </summary>
        /// <param name="pt3d">The pt3d.</param>
        /// <returns></returns>
        public static Point3d ToUCS(this Point3d pt3d)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            
            Editor ed = doc.Editor;
            // The inverse of the UCS matrix maps from WCS back to UCS, so it exactly undoes ToWCS
            // when the UCS has not changed.
            return pt3d.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
        }

    }
}
