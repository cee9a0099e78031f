/*
 * A palette view model holding a collection of SHPPoint items and exposing zoom, pan, select and
 * refresh commands over their object ids in the active drawing. Each constructor records what kind
 * of parent owns the collection. OnRefresh and UpdatePoints use that parent kind to choose how
 * points are reloaded and which parent's data grid receives them. Every command locks the active
 * document first and reports exceptions through WriteErrorMessage instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.Civil.ApplicationServices;

using static AeccSHPImportExportApp.Utilities.C3DRUtilities;

using static Autodesk.AutoCAD.ApplicationServices.Core.Application;
using static Autodesk.Civil.ApplicationServices.CivilApplication;
using static AeccSHPImportExportApp.Extensions.CivilDocumentExtensions;
using static AeccSHPImportExportApp.Extensions.EditorExtensions;

using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Utilities;
using System.Collections.ObjectModel;

namespace AeccSHPImportExportApp.Palette
{
    public class SHPPoints:BaseViewModel
    {
        /// <summary>
        /// Set only by the constructors; it selects the branch taken in OnRefresh and UpdatePoints.
        /// </summary>
        public ParentType ParentTyp { get; set; }
        public ObservableCollection<SHPPoint> Points { get; set; }
        private RelayCommand _zoomTo;
        private RelayCommand _panTo;
        private RelayCommand _select;
        private RelayCommand _onRefresh;

        public SHPPoints(SHPDwgInfo parent) : base(parent)
        {
            ParentTyp = ParentType.SHPDwgInfo;
            Points = new ObservableCollection<SHPPoint>();
        }
        /// <summary>
        /// Uses the caller's collection instance directly, so later changes to it show up here.
        /// </summary>
        public SHPPoints(ObservableCollection<SHPPoint> pts, SHPDwgInfo parent) : base(parent) 
        {
            ParentTyp = ParentType.SHPDwgInfo;
            Points = pts;
        }
        public SHPPoints(SHPFile shpFile) : base(shpFile) 
        {
            ParentTyp = ParentType.SSHPFile;
            Points = new ObservableCollection<SHPPoint>();
        }
        public SHPPoints(QueryDwgInfo parent) : base(parent)
        {
            ParentTyp = ParentType.QueryDwgInfo;
            Points = new ObservableCollection<SHPPoint>();
        }
        /// <summary>
        /// Ids come back in collection order. A null Points gives an empty list, so the commands
        /// never receive null.
        /// </summary>
        public List<ObjectId> GetAllObjectIds()
        {
            if(Points != null)
            {
                return Points.Select(p => p.ObjId).ToList();
            }else
            {
                return new List<ObjectId>();
            }
        }
        public ICommand ZoomTo
        {
            get
            {
                // Created on first access; each later get returns the same command instance.
                if (_zoomTo == null)
                {
                    _zoomTo = new RelayCommand(param => this.OnZoomTo());
                }
                return _zoomTo;
            }
        }
        private void OnZoomTo()
        {
            try
            {
                var doc = DocumentManager.MdiActiveDocument;
                // The lock is taken because the command is triggered from the palette rather than
                // from within an AutoCAD command.
                using (doc.LockDocument())
                {
                    doc.Editor.ZoomToObjIds(GetAllObjectIds());

                }
            }
            catch (Exception ex)
            {
                WriteErrorMessage("OnZoomTo", ex.Message);
            }

        }
        public ICommand PanTo
        {
            get
            {
                if (_panTo == null)
                {
                    _panTo = new RelayCommand(param => this.OnPanTo());
                }
                return _panTo;
            }
        }
        private void OnPanTo()
        {
            try
            {
                var doc = DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    doc.Editor.PanToObjectIds(GetAllObjectIds());

                }
            }
            catch (Exception ex)
            {
                WriteErrorMessage("OnPanTo", ex.Message);
            }

        }
        public ICommand Select
        {
            get
            {
                if (_select == null)
                {
                    _select = new RelayCommand(param => this.OnSelect());
                }
                return _select;
            }
        }
        private void OnSelect()
        {
            try
            {
                var doc = DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    // Makes the points' objects the pickfirst selection; FlushGraphics pushes the
                    // change to the screen straight away.
                    doc.Editor.SetImpliedSelection(GetAllObjectIds().ToArray());
                    Utils.FlushGraphics();
                }
            }
            catch (Exception ex)
            {
                WriteErrorMessage("OnSelect", ex.Message);
            }

        }
        public ICommand RefreshObject
        {
            get
            {
                if (_onRefresh == null)
                {
                    _onRefresh = new RelayCommand(param => this.OnRefresh());
                }
                return _onRefresh;
            }
        }
        /// <summary>
        /// First lets every point refresh itself inside an open transaction, then reloads according
        /// to the parent kind. SSHPFile and SHPDwgInfo both go through UpdatePoints. QueryDwgInfo
        /// instead hands the current Points to the data grid two levels up, without reloading.
        /// Finally it raises a change notice named "SHPPoints".
        /// </summary>
        public void OnRefresh()
        {
            try
            {
                var doc = DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    using (doc.TransactionManager.StartTransaction())
                    {
                        foreach (var p in Points)
                        {
                            p.Update();
                        }
                        switch (ParentTyp)
                        {
                            case ParentType.SSHPFile:
                                UpdatePoints();
                                break;
                            case ParentType.SHPDwgInfo:
                                UpdatePoints();
                                break;
                            case ParentType.QueryDwgInfo:
                                var q = _parent as QueryDwgInfo;
                                q.ParentQryDwgInfos.ParentSHPIwgInfo.DataGridPointItems = Points;
                                break;
                        }

                        NotifyPropertyChanged("SHPPoints");

                    }
                }

            }
            catch (Exception ex)
            {
                WriteErrorMessage("OnRefresh", ex.Message);
            }

        }


        private void UpdatePoints()
        {
            // Fetched for every parent kind, but used only by the SHPDwgInfo branch below.
            var shpPoints = Extensions.CivilDocumentExtensions.GetSHPPoints(CivilApplication.ActiveDocument, this);

            switch (ParentTyp)
            {
                case ParentType.SSHPFile:
                    var shpFile = _parent as SHPFile;
                    // Narrows the existing Points to one file rather than reloading them. Only the
                    // point's path is upper-cased, so "C:\a.shp" matches a file path of "C:\A.SHP"
                    // but not "C:\a.shp".
                    Points = new ObservableCollection<SHPPoint>(Points.Where(f => f.SHPPathAndFile.ToUpper() == shpFile.SHPPathAndFile));
                    // The filtered set is pushed to the drawing-level info reached through the
                    // file's import event chain, and its grids are then notified.
                    shpFile.ParentImportEvent.ParentImportEvents.ParentDwgInfo.DataGridPointItems = Points;
                    shpFile.ParentImportEvent.ParentImportEvents.ParentDwgInfo.NotifyDataGrids();
                    break;
                case ParentType.SHPDwgInfo:
                    // Replaces the collection with the freshly read points and hands the same
                    // instance to the parent's grid.
                    Points = shpPoints;
                    var shpDwgInfo = _parent as SHPDwgInfo;
                    shpDwgInfo.DataGridPointItems = Points;
                    shpDwgInfo.NotifyDataGrids();
                    break;
                case ParentType.QueryDwgInfo:
                    var qDwgInfo = _parent as QueryDwgInfo;
                    // Reruns the parent query, which rebuilds the results rather than reusing
                    // Points.
                    qDwgInfo.RunQuery();
                    break;
            }
        }


    }
}
