// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices.MPolygon (a polygon of loops made
// from closed polylines) and its point-in-loop test, in plan; arcs count as their chords.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class MPolygon : Entity
    {
        private readonly List<List<Point2d>> _loops = new List<List<Point2d>>();

        public void AppendLoopFromBoundary(Polyline polyline, bool excludeCrossing, double tolerance)
        {
            _loops.Add(polyline.Points.ToList());
        }

        /// <summary>The indexes of the loops that hold the point.</summary>
        public IntegerCollection IsPointInsideMPolygon(Point3d worldPoint, double tolerance)
        {
            var inside = new IntegerCollection();
            for (int i = 0; i < _loops.Count; i++)
            {
                if (Contains(_loops[i], worldPoint)) inside.Add(i);
            }
            return inside;
        }

        /// <summary>Even-odd rule: a ray to the right crosses the loop an odd number of times.</summary>
        private static bool Contains(List<Point2d> loop, Point3d p)
        {
            bool inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                if ((loop[i].Y > p.Y) != (loop[j].Y > p.Y) &&
                    p.X < (loop[j].X - loop[i].X) * (p.Y - loop[i].Y) / (loop[j].Y - loop[i].Y) + loop[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
