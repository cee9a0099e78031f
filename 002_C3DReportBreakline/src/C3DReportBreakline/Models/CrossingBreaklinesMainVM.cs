/*
 * View model behind the crossing breaklines palette. LoadCrossingDatas compares every pair of a
 * TIN surface's breaklines segment by segment and fills AllCrossingDatas. ElevDifferenceThreshold
 * decides whether CrossingDatas, the list shown, is that same collection or a filtered copy.
 * Selecting a CrossingDataVM draws a red transient circle, which the row adds to CrossingMarkers
 * and which ClearCrossingMarkers erases from the display. PanToSelection zooms to the selected
 * rows, SelectionChanged does the same when ShouldAutoPan is on, and errors from either go to the
 * command line.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using C3DReportBreakline.Extensions;
using C3DReportBreakline.Utils;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.WPFControls;
using BaseViewModel = C3DReportPointAlignTable.Utilities.BaseViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.AECC.Interop.UiSurvey;

namespace C3DReportBreakline.Models
{
    public class CrossingBreaklinesMainVM : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// The list shown: either AllCrossingDatas itself or a filtered copy made by the threshold
        /// setter.
        /// </summary>
        public ObservableCollection<CrossingDataVM> CrossingDatas { get; set; }
        public ObservableCollection<CrossingDataVM> AllCrossingDatas { get; set; }
        /// <summary>
        /// Circles drawn as transients by the rows; each row adds its own circle on selection and
        /// removes it on deselection.
        /// </summary>
        public DBObjectCollection CrossingMarkers { get; set; }

        private double _elevDiff;
        public double ElevDifferenceThreshold
        {
            get { return _elevDiff; }
            set
            {
                SetProperty(ref _elevDiff, value);
                // A positive threshold keeps rows whose absolute elevation difference is strictly
                // below it: with 0.5, the differences 0.30, -0.70 and 0.50 leave only 0.30. Zero
                // or less shows every row.
                if (ElevDifferenceThreshold > 0)
                {
                    // Parses the formatted text back to a number, so the comparison uses the
                    // rounded value shown.
                    CrossingDatas = new ObservableCollection<CrossingDataVM>(
                    AllCrossingDatas.Where(c => Math.Abs(c.ElevationDifference.ToDouble()) < Math.Abs(ElevDifferenceThreshold)).ToList());
                }
                else
                {
                    // Shares the instance, so later changes to AllCrossingDatas appear without
                    // filtering again.
                    CrossingDatas = AllCrossingDatas;
                }
                // CrossingDatas is an auto-property that raises nothing itself, so the binding is
                // told about the change here.
                NotifyPropertyChanged(nameof(CrossingDatas));
            }
        }

        private bool? _shouldAutoPan;
        public bool? ShouldAutoPan
        {
            get { return _shouldAutoPan; }
            set => SetProperty(ref _shouldAutoPan, value);
        }

        private bool _isPaletteVisibile;
        public bool IsPaletteVisibile
        {
            get { return _isPaletteVisibile; }
            set => SetProperty(ref _isPaletteVisibile, value);
        }

        #endregion

        #region Commands  

        private RelayCommand _panToSelection;
        public ICommand PanToSelection
        {
            get
            {
                // Created on the first read and reused after that.
                if (_panToSelection == null)
                {
                    _panToSelection =
                        new RelayCommand(param => { OnPanToSelection(); });
                }
                return _panToSelection;
            }
        }
        private void OnPanToSelection()
        {
            try
            {
                PanToSelections();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage(nameof(OnPanToSelection), ex.Message);
            }
        }

        private void PanToSelections()
        {
            // Only rows in the shown list count, so rows that are filtered out are never zoomed
            // to.
            List<CrossingDataVM> selections = CrossingDatas.Where(p => p.IsSelected).ToList();

            if (!selections.Any())
                return;

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // A single crossing is passed as the third Zoom argument with the corners left
            // default. Several crossings give the corners of their bounding box: (100,200),
            // (150,180) and (120,260) give (100,180) and (150,260). All points use Z = 0.
            if (selections.Count == 1)
            {
                Point3d p = new Point3d(selections[0].EastingVal, selections[0].NorthingVal, 0);
                ed.Zoom(default, default, p);
                return;
            }

            double left = selections.Min(p => p.EastingVal);
            double right = selections.Max(p => p.EastingVal);
            double bottom = selections.Min(p => p.NorthingVal);
            double top = selections.Max(p => p.NorthingVal);

            ed.Zoom(new Point3d(left, bottom, 0), new Point3d(right, top, 0), default);
        }


        private RelayCommand _selectionChanged;
        public ICommand SelectionChanged
        {
            get
            {
                if (_selectionChanged == null)
                {
                    _selectionChanged =
                        new RelayCommand(param => OnSelectionChanged());
                }
                return _selectionChanged;
            }
        }

        private void OnSelectionChanged()
        {
            try
            {
                // The cast throws on a null ShouldAutoPan, and the catch reports that like any
                // other error.
                if ((bool)ShouldAutoPan)
                    PanToSelections();
            }
            catch (Exception e)
            {
                C3DRUtilities.WriteErrorMessage(nameof(OnSelectionChanged), e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Top-level view model with no parent; rows get this instance as their parent.
        /// </summary>
        public CrossingBreaklinesMainVM() : base(null)
        {
            AllCrossingDatas = new ObservableCollection<CrossingDataVM>();
            CrossingDatas = new ObservableCollection<CrossingDataVM>();
            ShouldAutoPan = true;
            // Runs the setter, which with 0 points CrossingDatas at AllCrossingDatas and replaces
            // the separate empty list made just above.
            ElevDifferenceThreshold = 0;
            CrossingMarkers = new DBObjectCollection();
        }

        #region Crossings

        /// <summary>
        /// Fills AllCrossingDatas with every place where two breaklines of the surface cross in plan:
        /// both names, the easting and northing, and the first breakline's elevation there less the
        /// second's, each interpolated along its own segment. The texts take the precision of the
        /// surface settings' coordinates and elevations. The old crossings and their markers go.
        /// </summary>
        public void LoadCrossingDatas(Autodesk.Civil.DatabaseServices.TinSurface surface)
        {
            // ClearCrossingMarkers erases and disposes the old circles but leaves them in the
            // collection, so the collection is emptied next.
            ClearCrossingMarkers();
            CrossingMarkers.Clear();
            AllCrossingDatas.Clear();

            var surfSettings = CivilApplication.ActiveDocument.Settings.GetSettings<Autodesk.Civil.Settings.SettingsSurface>();
            // The precision becomes a fixed-point format: 3 gives "F3", so 1234.5678 is shown as
            // 1234.568.
            string coordFormat = "F" + surfSettings.Coordinate.Precision.Value.ToString();
            string elevFormat = "F" + surfSettings.Elevation.Precision.Value.ToString();
            var breaklines = surface.Breaklines;
            for (int i = 0; i < breaklines.Count; i++)
            {
                // j starts after i, so each unordered pair is compared once and no breakline is
                // compared with itself; 4 breaklines make 6 pairs.
                for (int j = i + 1; j < breaklines.Count; j++)
                {
                    foreach (double[] crossing in GetCrossings(breaklines[i].Vertices, breaklines[j].Vertices))
                    {
                        // The difference is the first breakline's elevation minus the second's, in
                        // the order of the surface's breakline list.
                        AllCrossingDatas.Add(new CrossingDataVM(this)
                        {
                            Breakline1Name = breaklines[i].Name,
                            Breakline2Name = breaklines[j].Name,
                            Easting = crossing[0].ToString(coordFormat),
                            Northing = crossing[1].ToString(coordFormat),
                            ElevationDifference = (crossing[2] - crossing[3]).ToString(elevFormat)
                        });
                    }
                }
            }
            // Applies the threshold to the new crossings.
            ElevDifferenceThreshold = ElevDifferenceThreshold;
        }

        /// <summary>
        /// The plan crossings of two 3D polylines as { easting, northing, elevation on the first,
        /// elevation on the second }. A segment holds its start and, only when it is the last, its
        /// end, so a crossing at a vertex counts once; parallel segments have none.
        /// </summary>
        private static IEnumerable<double[]> GetCrossings(IList<Point3d> line1, IList<Point3d> line2)
        {
            // Segments run from vertex a-1 to vertex a, so a polyline with fewer than two vertices
            // yields nothing.
            for (int a = 1; a < line1.Count; a++)
            {
                for (int b = 1; b < line2.Count; b++)
                {
                    Point3d p = line1[a - 1], q = line1[a], r = line2[b - 1], s = line2[b];
                    double dx1 = q.X - p.X, dy1 = q.Y - p.Y, dx2 = s.X - r.X, dy2 = s.Y - r.Y;
                    // Plan cross product of the two directions; zero means the segments are
                    // parallel or one has zero length.
                    double denom = dx1 * dy2 - dy1 * dx2;
                    if (denom == 0)
                        continue;

                    // Fractions along each segment: p + t (q - p) = r + u (s - r).
                    double t = ((r.X - p.X) * dy2 - (r.Y - p.Y) * dx2) / denom;
                    // Example: p (0,0,0), q (10,0,10), r (5,-5,2) and s (5,5,4) give denom 100, t
                    // 0.5 and u 0.5, so the crossing is at (5,0) with elevations 5 and 3.
                    double u = ((r.X - p.X) * dy1 - (r.Y - p.Y) * dx1) / denom;
                    if (t < 0 || u < 0 || t > 1 || u > 1 || (t == 1 && a < line1.Count - 1) || (u == 1 && b < line2.Count - 1))
                        continue;

                    // Each elevation is interpolated by its own segment's plan fraction.
                    yield return new[] { p.X + t * dx1, p.Y + t * dy1, p.Z + t * (q.Z - p.Z), r.Z + u * (s.Z - r.Z) };
                }
            }
        }

        #endregion

        /// <summary>
        /// Erases each circle from the display and disposes it; the collection keeps its entries,
        /// so callers clear it afterwards.
        /// </summary>
        public void ClearCrossingMarkers()
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection selected = new IntegerCollection();
            if (CrossingMarkers != null)
            {
                foreach (DBObject marker in CrossingMarkers)
                {
                    tm.EraseTransient(marker, selected);
                    marker.Dispose();
                }
            }
        }
    }
}
