/*
 * Splits a curve into spans between curve parameters and decides which spans a trim removes.
 * Callers flag each TrimSplitSegment for deletion, either from selected intersection parameters or
 * by testing a point against an MPolygon built from a closed polyline. ConsolidateTrimSegments
 * then merges neighbouring spans that share a flag. GetSplitPoints and GetSplitPointsZeroElev
 * return the break points between the remaining spans, one fewer than the span count.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Trim
{
    #region TrimIntersectionPoint
    /// <summary>
    /// Pairs a curve parameter with the 3D point found at that parameter.
    /// </summary>
    public class TrimIntersectionPoint
    {
        public double Parameter { get; set; }
        public Point3d IntersectionPt { get; set; }

    }
    #endregion

    #region TrimSplitSegment
    public class TrimSplitSegment
    {
        public double StartParam { get; set; }
        public Point3d StartPoint { get; set; }
        public double EndParam { get; set; }
        public Point3d EndPoint { get; set; }
        /// <summary>
        /// Halfway in parameter space, not in length. For example, StartParam 2.0 and EndParam 5.0
        /// give 3.5.
        /// </summary>
        public double MidpointParam => (StartParam + EndParam) / 2;
        public bool DeleteSegment { get; set; }

        #region constructor
        public TrimSplitSegment()
        {
            DeleteSegment = false;
        }
        #endregion

        #region CheckIfTrimmable
        /// <summary>
        /// Flags the span for deletion when any selected parameter lies within its range, inclusive
        /// at both ends. A parameter exactly at a shared boundary therefore flags both neighbouring
        /// spans.
        /// </summary>
        public void CheckToUseSegment(List<TrimIntersectionPoint> selectedTrimPoints)
        {
            if (selectedTrimPoints == null) return;
            foreach(var selectedTrimPt in selectedTrimPoints)
            {
                if (selectedTrimPoints.Where(p =>
                (this.StartParam <= p.Parameter && p.Parameter <= this.EndParam)).Any())
                {
                    this.DeleteSegment = true;
                    return;
                }
            }
        }

        /// <summary>
        /// With useTrimOutside the span is deleted when tryPt lies outside the boundary, otherwise
        /// when it lies inside. A null polygon counts as outside.
        /// </summary>
        public void CheckToUseSegment(Point3d tryPt, MPolygon mpg, bool useTrimOutside)
        {
            bool pointIsInside = TrimSplitSegment.IsPointInside(tryPt, mpg);
            if (useTrimOutside) this.DeleteSegment = !pointIsInside;
            else this.DeleteSegment = pointIsInside;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Sorts by StartParam, then folds each run of equal DeleteSegment flags into its first
        /// span by extending that span's end. Example: [0,1] keep, [1,2] keep, [2,3] delete gives
        /// [0,2] keep and [2,3] delete. The surviving span objects are changed in place.
        /// </summary>
        public static List<TrimSplitSegment> ConsolidateTrimSegments(List<TrimSplitSegment> trimSplitSegments)
        {
            List<TrimSplitSegment> segmentsToRemove = new List<TrimSplitSegment>();
            trimSplitSegments = trimSplitSegments.OrderBy(x => x.StartParam).ToList();
            int firstIndex = 0;
            for (int i = 0; i < trimSplitSegments.Count - 1; i++)
            {
                if (trimSplitSegments[firstIndex].DeleteSegment == trimSplitSegments[i + 1].DeleteSegment)
                {
                    trimSplitSegments[firstIndex].EndParam = trimSplitSegments[i + 1].EndParam;
                    trimSplitSegments[firstIndex].EndPoint = trimSplitSegments[i + 1].EndPoint;
                    segmentsToRemove.Add(trimSplitSegments[i + 1]);
                }
                else
                {
                    firstIndex = i + 1;
                }
            }
            // Removal waits until after the loop so that the indices used while merging stay
            // valid.
            foreach (var tSeg in segmentsToRemove)
            {
                trimSplitSegments.Remove(tSeg);
            }
            return trimSplitSegments;
        }

        public static Point3dCollection GetSplitPoints(List<TrimSplitSegment> trimSplitSegments)
        {
            if (trimSplitSegments == null) return null;
            Point3dCollection p3dC = new Point3dCollection();
            // Takes the end of every span except the last, which gives the interior break points.
            // Three spans give two points, and an empty list gives an empty collection.
            for(int i = 0; i < trimSplitSegments.Count - 1; i ++) p3dC.Add(trimSplitSegments[i].EndPoint);
            return p3dC;
        }

        public static Point3dCollection GetSplitPointsZeroElev(List<TrimSplitSegment> trimSplitSegments)
        {
            if (trimSplitSegments == null) return null;
            Point3dCollection p3dC = new Point3dCollection();
            // Same break points with Z set to 0, for splitting in plan.
            for (int i = 0; i < trimSplitSegments.Count - 1; i++) p3dC.Add(new Point3d(trimSplitSegments[i].EndPoint.X, trimSplitSegments[i].EndPoint.Y, 0.00));
            return p3dC;
        }

        public static MPolygon GetMPolygon(Polyline bndryPoly)
        {
            // An open polyline whose ends coincide is closed in place. It has to be open for
            // write, so a transaction must be active. Other open polylines give null.
            if (!bndryPoly.Closed)
            {
                if(bndryPoly.StartPoint == bndryPoly.EndPoint)
                {
                    bndryPoly.UpgradeOpen();
                    bndryPoly.Closed = true;
                }
                else
                {
                    return null;
                }
            }

            double tol = Tolerance.Global.EqualPoint;
            MPolygon mpg = new MPolygon();
            mpg.AppendLoopFromBoundary(bndryPoly, false, tol);
            return mpg;
        }

        public static bool IsPointInside(Point3d point, MPolygon mpolyGon)
        {
            if (mpolyGon == null) return false;
            double tol = Tolerance.Global.EqualPoint;
            // GetMPolygon appends a single loop, so a count of 1 means the point is inside that
            // loop within the global point tolerance.
            int isIn = mpolyGon.IsPointInsideMPolygon(point, tol).Count;
            return isIn == 1;
        }

        #endregion

    }
    #endregion
}
