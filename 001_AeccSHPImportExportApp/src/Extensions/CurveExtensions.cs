/*
 * Turns AutoCAD and Civil 3D curves into vertex coordinate arrays for shapefile export. It also
 * provides helpers to test whether a point lies on a curve, to flatten curves into lightweight
 * polylines, and to find closest points in plan. GetVerticesAsArrayLists chooses a path by curve
 * type, and the 2D polyline path reuses the lightweight polyline path through a temporary copy.
 * The polyline and feature-line paths gather points in a dictionary keyed by curve parameter,
 * which AddPointsToArray emits in ascending order. Arc segments are split into steps whose length
 * comes from a mid-ordinate distance in the export settings.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// The members share no fields, so each call works only on its own arguments.
    /// </summary>
    public static class CurveExtensions
    {
        /// <summary>
        /// Fills three parallel arrays of the same length, one entry per exported vertex in order
        /// along the curve. Arc segments of polylines and feature lines are split into chords,
        /// while 3D polyline vertices are copied as they stand. A closed polyline or 3D polyline
        /// ends with its first vertex again.
        /// </summary>
        public static void GetVerticesAsArrayLists(this Curve curve, Export.SHPExportInformation exportInfo, out double[] xCoords, out double[] yCoords, out double[] zCoords)
        {
            List<double> xCoordList = new();
            List<double> yCoordList = new();
            List<double> zCoordList = new();

            //----- if the curve is a polyline...
            if (curve as Polyline is Polyline lwpolyline)
            {
                // Lightweight polylines skip any conversion and go straight to parameter-keyed
                // collection.
                ProcessPolyline(lwpolyline, exportInfo, xCoordList, yCoordList, zCoordList);
            }
            //----- if the curve is a polyline 2d...
            else if (curve as Polyline2d is Polyline2d pline2d)
            {

                // ConvertFrom with false as its second argument builds the copy without moving the
                // original's ObjectId, so the drawing's 2D polyline stays where it is. The
                // transaction is aborted, so nothing opened inside it is committed.
                using (OpenCloseTransaction trans = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.
                    WorkingDatabase.TransactionManager.StartOpenCloseTransaction())
                {
                    using (Polyline newPolyline = new Polyline())
                    {
                        newPolyline.ConvertFrom(pline2d, false);
                        ProcessPolyline(newPolyline, exportInfo, xCoordList, yCoordList, zCoordList);
                    }

                    trans.Abort();
                }
            }
            //----- if the curve is a polyline 3d...
            else if (curve as Polyline3d is Polyline3d pline3d)
            {
                // GetObject on each vertex id needs a transaction open on the caller's side.
                // Vertices are copied without densification because this branch reads no bulges.
                foreach (ObjectId vertexObjectId in pline3d)
                {
                    PolylineVertex3d vertex = vertexObjectId.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                    xCoordList.Add(vertex.Position.X);
                    yCoordList.Add(vertex.Position.Y);
                    zCoordList.Add(vertex.Position.Z);
                }
                // A closed 3D polyline ends back at its first vertex.
                if (pline3d.Closed && xCoordList.Count > 0)
                {
                    xCoordList.Add(xCoordList[0]);
                    yCoordList.Add(yCoordList[0]);
                    zCoordList.Add(zCoordList[0]);
                }
            }
            //----- else if this is another curve type....
            else
            {
                // Any curve that is not a polyline of these three kinds is handled as a feature
                // line.
                Dictionary<double, Point3d> paramDict = GetFeatureLinePointParam(curve, exportInfo, xCoordList, yCoordList, zCoordList);
                AddPointsToArray(xCoordList, yCoordList, zCoordList, paramDict);
            }

            xCoords = xCoordList.ToArray();
            yCoords = yCoordList.ToArray();
            zCoords = zCoordList.ToArray();
        }

        /// <summary>
        /// Collects PI points first and then every point, each under its curve parameter, so a
        /// point already stored as a PI point is not added twice. Keys are compared exactly, so
        /// only identical parameter values merge. The three coordinate lists are passed through to
        /// the arc helper.
        /// </summary>
        private static Dictionary<double, Point3d> GetFeatureLinePointParam(Curve curve, Export.SHPExportInformation exportInfo, List<double> xCoordList, List<double> yCoordList, List<double> zCoordList)
        {
            FeatureLine? featureLine = curve as FeatureLine;
            Dictionary<double, Point3d> paramDict = new Dictionary<double, Point3d>();
            //----- get the point param for the PI points
            foreach (Point3d tangentPt in featureLine.GetPoints(FeatureLinePointType.PIPoint))
            {
                // PI points are added without a duplicate check, so two PI points at the same
                // parameter make Add throw.
                double param = curve.GetParameterAtPoint(tangentPt);
                paramDict.Add(param, tangentPt);
            }
            //----- get the point param for the all the points
            int countArc = 0;
            foreach (Point3d pt in featureLine.GetPoints(FeatureLinePointType.AllPoints))
            {
                double param = curve.GetParameterAtPoint(pt);
                if (!paramDict.Keys.Contains(param))
                {
                    paramDict.Add(param, pt);
                }
                //----- add in the bulge points
                try
                {
                    // countArc is the position of the point in the all-points list, and it is used
                    // as the index of the segment that starts there. Any exception from the bulge
                    // lookup or the arc construction is swallowed, so that segment loses only its
                    // densification while the point itself stays.
                    if (Math.Abs(featureLine.GetBulge(countArc)) > 0)
                    {
                        Point2d pt1 = pt.ToPoint2d();
                        // The three points at parameters countArc, countArc + 0.5 and countArc + 1
                        // define the circle in plan. For countArc 2, these are the points at 2,
                        // 2.5 and 3.
                        Point2d pt3 = curve.GetPointAtParameter(countArc + 1).ToPoint2d();
                        Point2d pt2 = curve.GetPointAtParameter(countArc + 0.5).ToPoint2d();
                        using (CircularArc2d arc = new CircularArc2d(pt1, pt2, pt3))
                        {
                            ProcessFeatureLineArcSegment(featureLine, arc, exportInfo, xCoordList, yCoordList, zCoordList, paramDict, countArc);
                        }
                    }
                }
                catch { }
                countArc++;
            }
            return paramDict;
        }

        /// <summary>
        /// Sorting by key restores the order along the curve, whatever order the points were
        /// inserted in. For example, keys 1, 0 and 0.5 are emitted as 0, 0.5 and 1.
        /// </summary>
        private static void AddPointsToArray(List<double> xCoordList, List<double> yCoordList, List<double> zCoordList, Dictionary<double, Point3d> paramDict)
        {
            foreach (Point3d paramPoint3d in paramDict.OrderBy(p => p.Key).Select(p => p.Value).ToList())
            {
                xCoordList.Add(paramPoint3d.X);
                yCoordList.Add(paramPoint3d.Y);
                zCoordList.Add(paramPoint3d.Z);
            }
        }

        private static void ProcessPolyline(Polyline lwpolyline, Export.SHPExportInformation exportInfo, List<double> xCoordList, List<double> yCoordList, List<double> zCoordList)
        {
            Dictionary<double, Point3d> paramDict = GetPolylinePointParams(lwpolyline, exportInfo, xCoordList, yCoordList, zCoordList);
            AddPointsToArray(xCoordList, yCoordList, zCoordList, paramDict);
        }

        private static Dictionary<double, Point3d> GetPolylinePointParams(Polyline lwpolyline, Export.SHPExportInformation exportInfo, List<double> xCoordList, List<double> yCoordList, List<double> zCoordList)
        {
            // The dictionary is keyed by curve parameter, so a vertex shared by two adjacent
            // segments is stored once. Segment i runs from parameter i to i + 1, so the closing
            // vertex of a closed polyline is kept under its own key.
            Dictionary<double, Point3d> paramDict = new Dictionary<double, Point3d>();
            // Segment i spans parameters i to i + 1. For a closed three-vertex polyline, line
            // segments yield keys 0, 1, 2 and 3. Segment types other than Arc and Line add
            // nothing.
            for (int i = 0; i < lwpolyline.NumberOfVertices; i++)
            {
                switch (lwpolyline.GetSegmentType(i))
                {
                    case SegmentType.Arc:
                        ProcessPolylineArcSegment(lwpolyline, exportInfo, xCoordList, yCoordList, zCoordList, paramDict, i);
                        break;
                    case SegmentType.Line:
                        double paramStart = i;
                        if (!paramDict.Keys.Contains(paramStart))
                        {
                            Point3d pt = lwpolyline.GetPointAtParameter(paramStart);
                            paramDict.Add(paramStart, pt);
                        }
                        double paramEnd = i + 1;
                        if (!paramDict.Keys.Contains(paramEnd))
                        {
                            Point3d pt = lwpolyline.GetPointAtParameter(paramEnd);
                            paramDict.Add(paramEnd, pt);
                        }
                        break;
                    default:
                        break;
                }
            }
            return paramDict;
        }

        /// <summary>
        /// Walks along the arc by distance from its start, in equal steps, turning each distance
        /// into a polyline parameter. For a total length of 10 and a step of 3, it stores the
        /// start, the points at 3, 6 and 9, and then the end.
        /// </summary>
        private static void ProcessPolylineArcSegment(Polyline lwpolyline, Export.SHPExportInformation exportInfo, List<double> xCoordList, List<double> yCoordList, List<double> zCoordList, Dictionary<double, Point3d> paramDict, int i)
        {
            CircularArc3d arc = lwpolyline.GetArcSegmentAt(i);
            double arcLength;
            // The smaller distance applies only when the flag is set and the radius is strictly
            // below the limit. A radius equal to MaxSmallCurveRadius uses the normal distance.
            if (exportInfo.UseSmallMidOrdinateDistance && arc.Radius < exportInfo.MaxSmallCurveRadius)
            {
                arcLength = exportInfo.MidOrdinateSmallDistance.GetArchLengthFromMidOrdinateDistance(arc.Radius);
            }
            else
            {
                arcLength = exportInfo.MidOrdinateDistance.GetArchLengthFromMidOrdinateDistance(arc.Radius);
            }
            // The length is measured on the arc itself, between its own start and end parameters.
            // It is then added to the start's distance along the polyline to get the end distance.
            double totalArcLength = arc.GetLength(arc.GetParameterOf(arc.StartPoint), arc.GetParameterOf(arc.EndPoint), 0);
            double dist = lwpolyline.GetDistAtPoint(arc.StartPoint);
            double endDist = dist + totalArcLength;
            double paramStart = lwpolyline.GetParameterAtDistance(dist);
            double paramEnd = lwpolyline.GetParameterAtDistance(dist + totalArcLength);
            //----- first add the start param
            if (!paramDict.Keys.Contains(paramStart))
            {
                Point3d pt = lwpolyline.GetPointAtDist(dist);
                paramDict.Add(paramStart, pt);
            }
            // The first interior point lies one step past the start. The loop stops strictly
            // before endDist, so the exact end is added only by the final block. When the step is
            // longer than the arc, the segment is exported as a single chord.
            dist += arcLength;
            //----- second add the middle params
            while (dist < endDist)
            {
                double param = lwpolyline.GetParameterAtDistance(dist);
                if (!paramDict.Keys.Contains(param))
                {
                    Point3d pt = lwpolyline.GetPointAtDist(dist);
                    paramDict.Add(param, pt);
                }
                dist += arcLength;
            }
            //----- third add the end param
            if (!paramDict.Keys.Contains(paramEnd))
            {
                Point3d pt = lwpolyline.GetPointAtParameter(paramEnd);
                paramDict.Add(paramEnd, pt);
            }
        }

        /// <summary>
        /// Mirrors the polyline arc walk, but the start and end parameters are i and i + 1
        /// directly. The radius and total length come from the plan arc, while the stored points
        /// come from the feature line itself and keep its elevations.
        /// </summary>
        private static void ProcessFeatureLineArcSegment(FeatureLine fLine, CircularArc2d arc2d, Export.SHPExportInformation exportInfo, List<double> xCoordList, List<double> yCoordList, List<double> zCoordList, Dictionary<double, Point3d> paramDict, int i)
        {
            double arcLength;
            if (exportInfo.UseSmallMidOrdinateDistance && arc2d.Radius < exportInfo.MaxSmallCurveRadius)
            {
                arcLength = exportInfo.MidOrdinateSmallDistance.GetArchLengthFromMidOrdinateDistance(arc2d.Radius);
            }
            else
            {
                arcLength = exportInfo.MidOrdinateDistance.GetArchLengthFromMidOrdinateDistance(arc2d.Radius);
            }
            double totalArcLength = arc2d.GetLength(arc2d.GetParameterOf(arc2d.StartPoint), arc2d.GetParameterOf(arc2d.EndPoint));
            double dist = fLine.GetDistanceAtParameter(i);
            double endDist = dist + totalArcLength;
            double paramStart = i;
            double paramEnd = i + 1;
            //----- first add the start param
            if (!paramDict.Keys.Contains(paramStart))
            {
                Point3d pt = fLine.GetPointAtDist(dist);
                paramDict.Add(paramStart, pt);
            }
            dist += arcLength;
            //----- second add the middle params
            while (dist < endDist)
            {
                // A distance on the feature line is turned into a parameter by way of the point at
                // that distance.
                double param = fLine.GetParameterAtDistanceViaPoint(dist);
                if (!paramDict.Keys.Contains(param))
                {
                    Point3d pt = fLine.GetPointAtDist(dist);
                    paramDict.Add(param, pt);
                }
                dist += arcLength;
            }
            //----- third add the end param
            if (!paramDict.Keys.Contains(paramEnd))
            {
                Point3d pt = fLine.GetPointAtParameter(paramEnd);
                paramDict.Add(paramEnd, pt);
            }
        }

        /// <summary>
        /// A distance of 0 returns parameter 0 without any lookup. Otherwise the parameter is read
        /// back from the point at that distance, so the NaN start value is always replaced.
        /// </summary>
        public static double GetParameterAtDistanceViaPoint(this Curve oCurve, double dist)
        {
            double parameter = double.NaN;
            if (dist == 0.0)
            {
                parameter = 0.0;
            }
            else
            {
                Point3d pt = oCurve.GetPointAtDist(dist);
                parameter = oCurve.GetParameterAtPoint(pt);
            }
            return parameter;
        }

        /// <summary>
        /// The curve is not extended, so a point beyond an endpoint is measured against that
        /// endpoint. The result is true when the gap is within the global equal-point tolerance.
        /// Any exception thrown by the query yields false.
        /// </summary>
        public static bool IsPointOn(this Curve curve, Point3d pt3d)
        {
            try
            {
                Point3d onCurvePt = curve.GetClosestPointTo(pt3d, false);
                if ((onCurvePt - pt3d).Length <= Tolerance.Global.EqualPoint)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A lightweight polyline is returned as the same instance. A feature line is flattened and
        /// then converted by recursion. 2D and 3D polylines produce a new polyline that is not
        /// added to any database. Any other curve gives null.
        /// </summary>
        public static Polyline? ToPolyline(this Curve curve)
        {
            if (curve as Polyline is Polyline pline1)
            {
                return pline1;
            }
            else if (curve as FeatureLine is FeatureLine fLine)
            {
                return ToPolyline(fLine.GetFlatCurve());
            }
            else if (curve as Polyline2d is Polyline2d pline2d)
            {
                // The conversion reads a clone, so the caller's 2D polyline is left unchanged.
                Polyline2d? newPline2d = (curve as Polyline2d)!.Clone() as Polyline2d;
                Polyline? lwpoly = new Polyline();
                lwpoly.ConvertFrom(newPline2d, false);
                return lwpoly;
            }
            else if (curve as Polyline3d is Polyline3d pline3d && pline3d is not null)
            {
                Polyline3d? polyline3d = curve as Polyline3d;
                Polyline? polyline = new Polyline();
                int i = 0;
                foreach (ObjectId vertexObjectId in polyline3d)
                {
                    PolylineVertex3d vertex = vertexObjectId.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                    // ToPoint2d drops each vertex's Z value. A bulge of 0 and widths of 0 make
                    // every segment a straight line, and the Closed flag is copied afterwards.
                    polyline.AddVertexAt(i, vertex.Position.ToPoint2d(), 0, 0, 0);
                    i++;
                }
                polyline.Closed = polyline3d.Closed;
                return polyline;
            }
            return (Polyline)null;
        }

        /// <summary>
        /// The XY plane's normal is the Z axis, so the curve is projected along Z and the distance
        /// ignores elevation. The returned point lies on the curve itself, and the curve is not
        /// extended.
        /// </summary>
        public static Point3d GetClosestPointToProjected(this Curve curve, Point3d pt3d)
        {
            Vector3d zptNormal = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis).Normal;
            return curve.GetClosestPointTo(pt3d, zptNormal, false);
        }
    }
}
