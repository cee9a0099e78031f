/*
 * One row of the crossing report: the two breakline names and the crossing's easting, northing and
 * elevation difference as formatted text. EastingVal and NorthingVal parse that text back for
 * zooming and drawing. Selecting the row draws a red circle at the crossing as a highlight
 * transient and adds it to the parent's CrossingMarkers. Deselecting erases and disposes that
 * circle. The parent given to the constructor is cast to CrossingBreaklinesMainVM for this, so
 * rows need a parent of that type.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.ApplicationServices;
using C3DReportBreakline.Extensions;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.Utilities;
using System;

namespace C3DReportBreakline.Models
{
    public class CrossingDataVM : BaseViewModel
    {
        #region Properties
        private string _breakline1Name;
        public string Breakline1Name
        {
            get { return _breakline1Name; }
            set { SetProperty(ref _breakline1Name, value); }
        }

        private string _breakline2Name;
        public string Breakline2Name
        {
            get { return _breakline2Name; }
            set { SetProperty(ref _breakline2Name, value); }
        }

        private string _easting;
        public string Easting
        {
            get { return _easting; }
            set { SetProperty(ref _easting, value); }
        }

        private string _elevationDifference;
        public string ElevationDifference
        {
            get { return _elevationDifference; }
            set { SetProperty(ref _elevationDifference, value); }
        }

        private string _northing;
        public string Northing
        {
            get { return _northing; }
            set { SetProperty(ref _northing, value); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // A crossing selected again keeps its one circle.
                if (value && !_isSelected)
                    AddMarker();
                else if (!value)
                    RemoveMarker();

                SetProperty(ref _isSelected, value); 
            }
        }
        /// <summary>
        /// Text that is null or empty reads as 0.
        /// </summary>
        public double EastingVal
        {
            get
            {
                if (!string.IsNullOrEmpty(_easting))
                    return _easting.ToDouble();
                return 0;
            }
        }
        public double NorthingVal
        {
            get
            {
                if (!string.IsNullOrEmpty(_northing))
                    return _northing.ToDouble();
                return 0;
            }
        }

        /// <summary>
        /// The circle drawn while the row is selected; RemoveMarker disposes it and sets this back
        /// to null.
        /// </summary>
        public DBObject Marker { get; set; }
        #endregion

        /// <summary>
        /// The base class keeps the parent as _parent, which the marker methods read back.
        /// </summary>
        public CrossingDataVM(BaseViewModel parent) : base(parent)
        {
        }

        private void AddMarker()
        {
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            // The radius is 0.015 times the editor scale factor, capped at 5: a factor of 100
            // gives 1.5, while 500 would give 7.5 and is held at 5. Metric and other units use the
            // same figures.
            double scale = doc.Editor.GetScaleFactor() * 0.1;
            double circleSize;
            if (cDoc.IsMetric())
            {
                circleSize = 0.15 * scale;
                if (circleSize > 5)
                    circleSize = 5;
            }
            else
            {
                circleSize = 0.15 * scale;
                if (circleSize > 5)
                    circleSize = 5;
            }

            // The circle is never added to the database; it exists only as a transient, and the
            // transaction is committed with nothing added through it.
            using (doc.LockDocument())
            using (Transaction t = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {                

                // Placed at the crossing's plan position at elevation 0.
                Circle circle = new Circle(new Point3d(EastingVal, NorthingVal, 0), Vector3d.ZAxis, circleSize)
                {
                    Color = Color.FromRgb(255, 0, 0),
                    LineWeight = LineWeight.LineWeight050
                };
                Marker = circle;
                ((CrossingBreaklinesMainVM)_parent).CrossingMarkers.Add(Marker);

                IntegerCollection markers = new IntegerCollection();
                TransientManager tm = TransientManager.CurrentTransientManager;
                tm.AddTransient(Marker, TransientDrawingMode.Highlight, 128, markers);

                t.Commit();
                // Redraws so the circle shows at once.
                Application.UpdateScreen();
            }
        }
        private void RemoveMarker()
        {
            // The circle is erased from the display before it is disposed.
            if (Marker != null && ((CrossingBreaklinesMainVM)_parent).CrossingMarkers.Contains(Marker))
            {
                ((CrossingBreaklinesMainVM)_parent).CrossingMarkers.Remove(Marker);
                TransientManager.CurrentTransientManager.EraseTransient(Marker, new IntegerCollection());
                Marker.Dispose();
                // Cleared so a later selection draws a new circle.
                Marker = null;
            }
        }
    }
}
