/*
 * Scans a 3D polyline's vertices in order to find its lowest and highest Z and the smallest and
 * largest absolute slope between consecutive vertices. Each slope is the rise divided by the 3D
 * distance between the two vertices, so a step from (0,0,0) to (0,4,3) has slope 3/5 = 0.6.
 */
using Autodesk.AutoCAD.Geometry;


namespace AeccSHPImportExportApp.Extensions
{
    using Autodesk.AutoCAD.DatabaseServices;
    using System;
    using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

    public static class Polyline3dExtensions
    {
        /// <summary>
        /// Gets the elevation parameters.
        /// </summary>
        /// <param name="poly3d">The POLY3D.</param>
        /// <param name="minElevation">The min elevation.</param>
        /// <param name="maxElevation">The max elevation.</param>
        /// <param name="minSlope">The min slope.</param>
        /// <param name="maxSlope">The max slope.</param>
        public static void GetElevationParameters(
            this Polyline3d poly3d,
            out double minElevation,
            out double maxElevation,
            out double minSlope,
            out double maxSlope)
        {

            // Starting values are the opposite extremes so the first vertex replaces them; for a
            // null polyline or one without vertices they are returned as they are, and slopes keep
            // them when no two consecutive vertices differ.
            minElevation = double.MaxValue;
            maxElevation = double.MinValue;
            minSlope = double.MaxValue;
            maxSlope = double.MinValue;

            if (poly3d == null)
            {
                return;
            }

            bool isFirstPoint = true;
            Point3d prevPt = new Point3d(0.0, 0.0, 0.0);
            foreach (ObjectId vertId in poly3d)
            {
                PolylineVertex3d vert = vertId.GetObject(OpenMode.ForRead) as PolylineVertex3d;

                if (vert.Position.Z > maxElevation) maxElevation = vert.Position.Z;
                if (vert.Position.Z < minElevation) minElevation = vert.Position.Z;

                if (!isFirstPoint)
                {
                    double dist = prevPt.DistanceTo(vert.Position);
                    // Coincident consecutive vertices are skipped, which avoids dividing by zero.
                    if (dist > 0)
                    {
                        double slope = Math.Abs((vert.Position.Z - prevPt.Z) / dist);
                        if (slope > maxSlope) maxSlope = slope;
                        if (slope < minSlope) minSlope = slope;
                    }
                }
                else
                {
                    isFirstPoint = false;
                }

                prevPt = vert.Position;

            }
        }
    }
}
