using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.Workers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;

namespace AeccSHPImportExportApp.Palette
{
    /// <summary>
    /// Model class representing a collection of SSHPFeatureLine objects.  Used by the SSHPFile class to hold all of the SSHPFeatureLine 
    ///  data in a collection.  A SSHPFile object has a feature lines collection object and a points collection object.<br/><br/>
    ///  
    /// Binds to the DataGrid Features Lines items.  When the user expands a tree view entity, then the associated SHPFile object is located in
    /// the object model and the SHPFile object is returned.  Now there are two collection objects, consisting of the feature lines collection and
    /// the points collection from the SHPFile object.  The program looks at the SHPFile object type, such as coming from a Query node, and then
    /// binds the associated feature lines collection object.<br/><br/>
    /// 
    /// Each collection object is associated with the entity created within the drawing, and the row within the features line collection can therefore update
    /// the entity within the drawing if changes are made to a value, and then the save command is executed.
    /// 
    /// This class can be thought of as a list view focused on feature lines, where the same data when expanded returns the points data from the SHPFile object.
    ///  Note that this data can either come from a date range query, from all entities, or from a specific SHPFile query, but basically the data displayed
    ///  in this list view is from the SHPFile object.<br/><br/>
    /// 
    /// EXAMPLE:
    /// User queries on all SHPFiles in entire drawing:<br/>
    /// Tree View: Queries | SHPFiles:All nodes<br/>
    /// Tree View Expand: One row displayed for each region code box drawn with the same code, and one row for each region feature line drawn
    ///                   within the drawing
    /// </summary>
    public class SHPFeatureLines : BaseViewModel
    {
        private RelayCommand _zoomTo;
        private RelayCommand _panTo;
        private RelayCommand _select;
        private RelayCommand _onRefresh;

        public ParentType ParentTyp { get; set; }
        public ObservableCollection<SHPFeatureLine> SHPFeatureLinesCollection { get; set; }

        public SHPFeatureLines(SHPDwgInfo parent) : base(parent)
        {
            ParentTyp = ParentType.SHPDwgInfo;
            SHPFeatureLinesCollection = new ObservableCollection<SHPFeatureLine>();
        }

        public SHPFeatureLines(SHPFile parent) : base(parent)
        {
            ParentTyp = ParentType.SSHPFile;
            SHPFeatureLinesCollection = new ObservableCollection<SHPFeatureLine>();
        }

        public SHPFeatureLines(ObservableCollection<SHPFeatureLine> featureLines, SHPFile parent) : base(parent)
        {
            ParentTyp = ParentType.SSHPFile;
            SHPFeatureLinesCollection = featureLines;
        }

        public SHPFeatureLines(Query.QueryDwgInfo parent) : base(parent)
        {
            ParentTyp = ParentType.QueryDwgInfo;
            SHPFeatureLinesCollection = new ObservableCollection<SHPFeatureLine>();
        }

        public List<ObjectId> GetAllObjectIds()
        {
            // Returns every stored id, including ones that may have been erased since the last
            // refresh. An empty list comes back when the collection is null, so callers never get
            // null.
            if (SHPFeatureLinesCollection != null) return SHPFeatureLinesCollection.Select(p => p.ObjId).ToList();
            return new List<ObjectId>();
        }

        /// <summary>
        /// This method updates all feature lines objIds to the value of the Parent object.  For example, if the parent is a SHPFile object then only feature lines associated
        /// with that SHPFile object are returned.  If the parent is a SHPDwgInfo then all feature lines are updated within the drawing.
        /// </summary>
        public void UpdateFeatureLines()
        {
            // The drawing is queried for every case, but only the SHPDwgInfo branch uses the
            // result; the other branches ignore it.
            var featureLines = CivilApplication.ActiveDocument.GetSHPFeatureLines(this);
            switch (ParentTyp)
            {
                case ParentType.SSHPFile:
                    var shpFile = _parent as SHPFile;
                    // Keeps only rows whose SHPPathAndFile matches the parent file, so rows from
                    // other files never reach this file's grid. This filters the existing
                    // collection rather than the fresh query result, so erased objects are not
                    // dropped here.
                    SHPFeatureLinesCollection = new ObservableCollection<SHPFeatureLine>(SHPFeatureLinesCollection.Where(f => f.SHPPathAndFile.ToUpper() == shpFile.SHPPathAndFile));
                    // The grid is bound to the new collection object, so it must be reassigned
                    // here; the old binding would keep showing the unfiltered list.
                    shpFile.ParentImportEvent.ParentImportEvents.ParentDwgInfo.DataGridFeatureLineItems = SHPFeatureLinesCollection;
                    shpFile.ParentImportEvent.ParentImportEvents.ParentDwgInfo.NotifyDataGrids();
                    break;
                case ParentType.SHPDwgInfo:
                    // For a drawing-level parent the fresh query result replaces the whole
                    // collection, which picks up objects added or erased since the last refresh.
                    SHPFeatureLinesCollection = featureLines;
                    (_parent as SHPDwgInfo).DataGridFeatureLineItems = SHPFeatureLinesCollection;
                    (_parent as SHPDwgInfo).NotifyDataGrids();
                    break;
                // Query parents rebuild their own lists by rerunning the query, so this collection
                // is left untouched.
                case ParentType.QueryDwgInfo:
                    (_parent as Query.QueryDwgInfo).RunQuery();
                    break;
            }
        }

        public ICommand ZoomTo
        {
            get
            {
                if (_zoomTo == null)
                {
                    _zoomTo = new RelayCommand((param) =>
                    {
                        OnZoomTo();
                    });
                }

                return _zoomTo;
            }
        }
        private void OnZoomTo()
        {
            try
            {
                // The document is locked because these editor calls run from a palette command,
                // outside the command context.
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    doc.Editor.ZoomToObjIds(GetAllObjectIds());
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed so a bad id cannot throw back into the WPF
                // command binding.
                _ = C3DRUtilities.WriteErrorMessage("OnZoomTo", ex.Message);
            }
        }

        public ICommand PanTo
        {
            get
            {
                if (_panTo == null)
                {
                    _panTo = new RelayCommand((param) =>
                    {
                        OnPanTo();
                    });
                }

                return _panTo;
            }
        }
        private void OnPanTo()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    doc.Editor.PanToObjectIds(GetAllObjectIds());
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnPanTo", ex.Message);
            }
        }

        public ICommand Select
        {
            get
            {
                if (_select == null)
                {
                    _select = new RelayCommand((param) =>
                    {
                        OnSelect();
                    });
                }

                return _select;
            }
        }
        private void OnSelect()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var ids = GetAllObjectIds();
                    // SetImpliedSelection takes an array, so the list is copied. FlushGraphics
                    // then makes the new selection highlight show at once.
                    doc.Editor.SetImpliedSelection(ids.ToArray());
                    Utils.FlushGraphics();
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnSelect", ex.Message);
            }
        }

        public ICommand RefreshObject
        {
            get
            {
                if (_onRefresh == null)
                {
                    _onRefresh = new RelayCommand((param) =>
                    {
                        OnRefresh();
                    });
                }

                return _onRefresh;
            }
        }
        public void OnRefresh()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    // The transaction is never committed, so it only gives the refresh an open
                    // context; any changes made through it are rolled back on dispose.
                    using (var startTransObj = doc.TransactionManager.StartTransaction())
                    {
                        // A query parent refreshes itself, which also covers this collection;
                        // other parents rebuild through UpdateFeatureLines.
                        if(ParentTyp == ParentType.QueryDwgInfo)
                        {
                            (_parent as Query.QueryDwgInfo).OnRefresh();
                        }
                        else
                        {
                            UpdateFeatureLines();
                        }

                        // Raised after the collection may have been replaced, so bindings re-read
                        // the new object.
                        NotifyPropertyChanged("SHPFeatureLines");
                    }
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
            }
        }
    }
}
