using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using C3DReportBreakline.Extensions;
using C3DReportBreakline.Utils;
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

        public ObservableCollection<CrossingDataVM> CrossingDatas { get; set; }
        public ObservableCollection<CrossingDataVM> AllCrossingDatas { get; set; }
        public DBObjectCollection CrossingMarkers { get; set; }

        private double _elevDiff;
        /// <summary>
        /// Setting a positive or negative value keeps only crossings whose absolute elevation
        /// difference is below its absolute value; zero shows every crossing.
        /// </summary>
        public double ElevDifferenceThreshold
        {
            get { return _elevDiff; }
            set
            {
                SetProperty(ref _elevDiff, value);
                if (ElevDifferenceThreshold > 0)
                {
                    // For example, a threshold of 0.5 keeps a crossing with difference -0.3 and
                    // drops one with 0.5.
                    CrossingDatas = new ObservableCollection<CrossingDataVM>(
                    AllCrossingDatas.Where(c => Math.Abs(c.ElevationDifference.ToDouble()) < Math.Abs(ElevDifferenceThreshold)).ToList());
                }
                else
                {
                    // This shares the same collection instance, so changes to AllCrossingDatas
                    // show directly.
                    CrossingDatas = AllCrossingDatas;
                }
                // CrossingDatas is a plain auto-property, so the view is told about the
                // replacement here.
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
            // Only the filtered list is searched, so selected rows hidden by the threshold are not
            // zoomed to.
            List<CrossingDataVM> selections = CrossingDatas.Where(p => p.IsSelected).ToList();

            if (!selections.Any())
                return;

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (selections.Count == 1)
            {
                // A single crossing is a point, so zoom centres on it instead of building a
                // zero-size window.
                Point3d p = new Point3d(selections[0].EastingVal, selections[0].NorthingVal, 0);
                ed.Zoom(default, default, p);
                return;
            }

            // The window is the bounding box of all selected crossings in easting and northing, at
            // elevation 0.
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
                // Throws when ShouldAutoPan is null; the exception is caught and written to the
                // command line.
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
        /// No parent; this view model is the root that CrossingDataVM casts its parent to.
        /// </summary>
        public CrossingBreaklinesMainVM() : base(null)
        {
            AllCrossingDatas = new ObservableCollection<CrossingDataVM>();
            CrossingDatas = new ObservableCollection<CrossingDataVM>();
            ShouldAutoPan = true;
            // Runs after both collections exist, because the setter reads AllCrossingDatas.
            ElevDifferenceThreshold = 0;
            CrossingMarkers = new DBObjectCollection();
        }

        public void ClearCrossingMarkers()
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            // An empty viewport list erases the transient from every viewport.
            IntegerCollection selected = new IntegerCollection();
            if (CrossingMarkers != null)
            {
                foreach (DBObject marker in CrossingMarkers)
                {
                    // Each marker is erased from the display before being disposed; the collection
                    // itself is not emptied.
                    tm.EraseTransient(marker, selected);
                    marker.Dispose();
                }
            }
        }
    }
}
