using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using AeccSHPImportExportApp.Extensions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// The drawing picks behind the import's spatial filter. A boundary is given as the closed
    /// ring of its corners in well-known-text order, "x y, x y, ..., x y" (first corner repeated
    /// last), ready for POLYGON((...)).
    /// </summary>
    public static class FilterSettings
    {
        #region Boundaries

        /// <summary>
        /// The rectangle of the current view.
        /// </summary>
        public static string BoundryFromDisplay
        {
            get
            {
                ViewTableRecord view = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView();
                Point2d c = view.CenterPoint;
                return GetRectangleRing(new Point2d(c.X - view.Width / 2, c.Y - view.Height / 2), new Point2d(c.X + view.Width / 2, c.Y + view.Height / 2));
            }
        }

        /// <summary>
        /// The rectangle between two picked corners, picked with the window set aside; "" when a
        /// pick is cancelled.
        /// </summary>
        public static string GetBoundaryFromRectangle(Window window)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            using (ed.StartUserInteraction(window))
            {
                PromptPointResult first = ed.GetPoint(new PromptPointOptions("\nSpecify first corner: "));
                if (first.Status != PromptStatus.OK)
                {
                    return "";
                }
                PromptPointResult second = ed.GetPoint(new PromptPointOptions("\nSpecify opposite corner: "));
                if (second.Status != PromptStatus.OK)
                {
                    return "";
                }
                return GetRectangleRing(new Point2d(first.Value.X, first.Value.Y), new Point2d(second.Value.X, second.Value.Y));
            }
        }

        private static string GetRectangleRing(Point2d a, Point2d b)
        {
            Point2d[] corners = { a, new Point2d(b.X, a.Y), b, new Point2d(a.X, b.Y), a };
            return string.Join(", ", corners.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture)));
        }

        #endregion

        #region Alignment

        /// <summary>
        /// The name of an alignment picked in the drawing, with the window set aside; "" when
        /// cancelled.
        /// </summary>
        public static string GetAlignment(Window window)
        {
            var options = new PromptEntityOptions("\nSelect an alignment: ");
            options.SetRejectMessage("\nThe object is not an alignment.");
            options.AddAllowedClass(typeof(Alignment), true);
            PromptEntityResult result;
            using (Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(window))
            {
                result = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(options);
            }
            if (result.Status != PromptStatus.OK)
            {
                return "";
            }
            using (Transaction tr = result.ObjectId.Database.TransactionManager.StartTransaction())
            {
                return ((Alignment)tr.GetObject(result.ObjectId, OpenMode.ForRead)).Name;
            }
        }

        /// <summary>
        /// The station of a picked point on the named alignment, with its station text; NaN when
        /// the pick is cancelled.
        /// </summary>
        public static double GetStation(Window window, string alignmentName, SettingSet settingSet, out string stationText)
        {
            stationText = "";
            ObjectId alignmentId = settingSet.DwgSettings.Alignments.First(a => a.AlignmentName == alignmentName).ObjId;
            if (!PickStationOffset(window, alignmentId, "\nSpecify station: ", out double station, out double offset))
            {
                return double.NaN;
            }
            stationText = station.GetStationString(alignmentId);
            return station;
        }

        /// <summary>
        /// The buffer as the distance of a picked point from the named alignment, with its
        /// distance text; NaN when the pick is cancelled.
        /// </summary>
        public static double GetBufferDistance(Window window, SettingSet settingSet, string alignmentName, out string distanceText)
        {
            distanceText = "";
            ObjectId alignmentId = settingSet.DwgSettings.Alignments.First(a => a.AlignmentName == alignmentName).ObjId;
            if (!PickStationOffset(window, alignmentId, "\nSpecify buffer distance from the alignment: ", out double station, out double offset))
            {
                return double.NaN;
            }
            double buffer = Math.Abs(offset);
            distanceText = buffer.FormatDistance();
            return buffer;
        }

        /// <summary>
        /// The band along the named alignment between the two stations, the buffer to each side:
        /// its left edge at a hundred even steps from the start station, then its right edge back.
        /// </summary>
        public static string GetAlignmentBoundary(string alignmentName, SettingSet settingSet, double startStation, double endStation, double buffer)
        {
            ObjectId alignmentId = settingSet.DwgSettings.Alignments.First(a => a.AlignmentName == alignmentName).ObjId;
            var ring = new List<Point2d>();
            using (Transaction tr = alignmentId.Database.TransactionManager.StartTransaction())
            {
                var alignment = (Alignment)tr.GetObject(alignmentId, OpenMode.ForRead);
                foreach (int side in new[] { -1, 1 })
                {
                    for (int i = 0; i <= 100; i++)
                    {
                        double easting = 0, northing = 0;
                        alignment.PointLocation(startStation + (endStation - startStation) * (side < 0 ? i : 100 - i) / 100, side * buffer, ref easting, ref northing);
                        ring.Add(new Point2d(easting, northing));
                    }
                }
            }
            ring.Add(ring[0]);
            return string.Join(", ", ring.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture)));
        }

        private static bool PickStationOffset(Window window, ObjectId alignmentId, string message, out double station, out double offset)
        {
            station = 0;
            offset = 0;
            PromptPointResult result;
            using (Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(window))
            {
                result = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint(new PromptPointOptions(message));
            }
            if (result.Status != PromptStatus.OK)
            {
                return false;
            }
            using (Transaction tr = alignmentId.Database.TransactionManager.StartTransaction())
            {
                ((Alignment)tr.GetObject(alignmentId, OpenMode.ForRead)).StationOffset(result.Value.X, result.Value.Y, ref station, ref offset);
            }
            return true;
        }

        #endregion
    }
}
