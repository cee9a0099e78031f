using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using C3DReportPointAlignTable.Extensions;

namespace C3DReportBreakline.Extensions
{
    public static class EditorExtensions
    {
        /// <summary>
        /// The drawing scale factor: 100 in model space of a drawing at 1:100, 1 in a layout.
        /// </summary>
        public static double GetScaleFactor(this Editor ed)
        {
            return ed.Document.Database.GetScale();
        }

        /// <summary>
        /// A centre other than the origin keeps the view's size and centres it there; otherwise the
        /// view becomes the window from pMin to pMax, made taller when the window is wider than
        /// the view's proportions.
        /// </summary>
        public static void Zoom(this Editor ed, Point3d pMin, Point3d pMax, Point3d pCenter)
        {
            ViewTableRecord view = ed.GetCurrentView();
            if (pCenter.DistanceTo(Point3d.Origin) != 0)
            {
                view.CenterPoint = new Point2d(pCenter.X, pCenter.Y);
            }
            else
            {
                double width = pMax.X - pMin.X;
                double height = pMax.Y - pMin.Y;
                double viewRatio = view.Width / view.Height;
                if (width > height * viewRatio) height = width / viewRatio;

                view.CenterPoint = new Point2d((pMin.X + pMax.X) * 0.5, (pMin.Y + pMax.Y) * 0.5);
                view.Width = width;
                view.Height = height;
            }
            ed.SetCurrentView(view);
        }
    }
}
