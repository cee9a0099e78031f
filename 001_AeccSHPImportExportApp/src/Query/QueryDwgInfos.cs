/*
 * Holds one drawing's list of saved queries and exposes bindable commands that either act on the
 * objects those queries found or manage the list itself. Zoom, pan and select collect object ids
 * from every query through GetAllObjectIds and pass them to the active editor, while the refresh
 * commands rerun each query. The new and import commands add queries with unique names, write the
 * whole list back into the drawing in a committed transaction, and then ask the parent to refresh
 * its grids. Work on the drawing happens inside a document lock because these commands are raised
 * from UI rather than from a running AutoCAD command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.UI.Windows;
using Autodesk.AutoCAD.Geometry;
using AeccSHPImportExportApp.Properties;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Extensions;

namespace AeccSHPImportExportApp.Query
{
    public class QueryDwgInfos : BaseViewModel
    {
        /// <summary>
        /// Back-reference to the owning drawing info. It is excluded from XML so that serializing
        /// this object does not pull in its parent. The new-query and import paths reach the saved
        /// query list through it.
        /// </summary>
        [XmlIgnore] public SHPDwgInfo ParentSHPIwgInfo { get; set; }
        /// <summary>
        /// The constructor of this class does not assign this collection, so it must be set before
        /// GetAllObjectIds or any command runs.
        /// </summary>
        public ObservableCollection<QueryDwgInfo> QueryDwgInfs
        {
            get; set;
        }

        /// <summary>
        /// Joins the ids of every query in list order. An object matched by two queries appears
        /// twice, because nothing removes duplicates.
        /// </summary>
        public List<ObjectId> GetAllObjectIds()
        {
            var ids = new List<ObjectId>();

            foreach (var queryDwg in this.QueryDwgInfs)
                ids.AddRange(queryDwg.GetAllObjectIds());

            return ids;
        }

        /// <summary>
        /// The parent goes both to the base view model and to ParentSHPIwgInfo.
        /// </summary>
        public QueryDwgInfos(SHPDwgInfo parent) : base(parent) 
        {
            this.ParentSHPIwgInfo = parent;
        }

        #region ZoomTo
        /// <summary>
        /// Each command is created on its first get and then cached, so bindings that read the
        /// property again receive the same instance.
        /// </summary>
        private RelayCommand _zoomTo;
        public ICommand ZoomTo
        {
            get
            {
                if (_zoomTo == null)
                {
                    _zoomTo = new RelayCommand(param => this.OnZoomTo());
                }
                return _zoomTo;
            }
        }

        public void OnZoomTo()
        {
            try
            {
                // The zoom runs with the active document locked. With no active document the call
                // throws, and C3DRUtilities reports the error instead of letting it reach the UI.
                using (Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.ZoomToObjIds(this.GetAllObjectIds());
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnZoomTo", ex.Message);
            }
        }
        #endregion

        #region PanTo
        private RelayCommand _panTo;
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

        public void OnPanTo()
        {
            try
            {
                using (Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.PanToObjectIds(this.GetAllObjectIds());
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnPanTo", ex.Message);
            }
        }
        #endregion

        #region Select
        private RelayCommand _select;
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

        public void OnSelect()
        {
            try
            {
                using (Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    // Makes the collected ids the pickfirst selection, so the next command the
                    // user starts can act on them.
                    Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(this.GetAllObjectIds().ToArray());

                    // Forces a redraw so the selection highlight appears without waiting for the
                    // next screen update.
                    Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnSelect", ex.Message);
            }
        }
        #endregion

        #region RefreshObject
        private RelayCommand _onRefresh;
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

        public void OnRefresh()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;

                using (doc.LockDocument())
                {
                    // Queries rerun while a transaction is open on the locked active document,
                    // whereas OnRefreshQueries runs them with no lock and no transaction.
                    using (var tr = doc.TransactionManager.StartTransaction()) 
                    {
                        foreach (var queryDwg in this.QueryDwgInfs)
                        {
                            queryDwg.RunQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
            }
        }
        #endregion

        #region NewQuery
        private RelayCommand _newQuery;
        public ICommand NewQuery
        {
            get
            {
                if (_newQuery == null)
                {
                    _newQuery = new RelayCommand(param => this.OnNewQuery());
                }
                return _newQuery;
            }
        }

        public void OnNewQuery()
        {
            try
            {
                // The existing names go to both the new query and its dialog.
                List<string> extNameList = this.QueryDwgInfs.Select(x => x.QueryName).ToList();
                QueryDwgInfo queryDwgInfo = new QueryDwgInfo(extNameList, this);
                QueryDwgWindow query = new QueryDwgWindow(queryDwgInfo, extNameList);
                // Nothing is added or saved unless the modal dialog returns true. On cancel the
                // new QueryDwgInfo is simply dropped.
                bool bIsOk = WindowUtility.ShowModalWindow(query);

                if (bIsOk)
                {
                    this.QueryDwgInfs.Add(queryDwgInfo);
                    // The query runs once right after it is added, before the drawing is locked
                    // for saving.
                    queryDwgInfo.RunQuery();

                    var doc = Application.DocumentManager.MdiActiveDocument;

                    using (doc.LockDocument())
                    {
                        using (var tr = doc.TransactionManager.StartTransaction())
                        {
                            // The full query list is rewritten, not only the new query, and the
                            // commit makes the change persist in the drawing.
                            QueryDwgInfo.WriteQueriesToDwg(this.ParentSHPIwgInfo.QueryDwgInfs.QueryDwgInfs);
                            this.ParentSHPIwgInfo.NotifyDataGrids();
                            tr.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here go straight to the command line with the localized error prefix, not
                // through C3DRUtilities.
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + Resources.Error_ + ex.Message);
            }
        }
        #endregion

        #region ExportQueries
        private RelayCommand _exportQueries;
        public ICommand ExportQueries
        {
            get
            {
                if (_exportQueries == null)
                {
                    _exportQueries = new RelayCommand(param => this.OnExportQueries());
                }
                return _exportQueries;
            }
        }

        public void OnExportQueries()
        {
            // Hands the whole list, in its current order, to QueryDwgInfo.Export.
            QueryDwgInfo.Export(this.QueryDwgInfs);
        }
        #endregion

        #region ImportQueries
        private RelayCommand _importQueries;
        public ICommand ImportQueries
        {
            get
            {
                if (_importQueries == null)
                {
                    _importQueries = new RelayCommand(param => this.OnImportQueries());
                }
                return _importQueries;
            }
        }

        public void OnImportQueries()
        {
            try
            {
                var queries = QueryDwgInfo.Import();

                List<string> extNameList = this.QueryDwgInfs.Select(n => n.QueryName).ToList();

                foreach (var q in queries)
                {
                    // Each imported name is checked against the existing names and against names
                    // already given to earlier imports in this loop. Two imported queries with the
                    // same name therefore still end up distinct.
                    var name = q.QueryName.CheckNameAndIncrement(extNameList);
                    extNameList.Add(name);
                    q.QueryName = name;

                    // Parent links are set on the query's holder and on each of its items before
                    // FillProperties runs on that item.
                    q.QueryHolder.ParentQueryDwgInfo = q;

                    foreach (var item in q.QueryHolder.QueryItems)
                    {
                        item.ParentQueryItemDwgHolder = q.QueryHolder;
                        item.FillProperties();
                    }

                    this.QueryDwgInfs.Add(q);
                }

                //Sort Queries
                this.SortQueries();


                ////save new Queries to dwg
                var doc = Application.DocumentManager.MdiActiveDocument;

                // Saving happens only after every imported query has been added and sorted, so the
                // drawing receives the list in name order.
                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        QueryDwgInfo.WriteQueriesToDwg(this.ParentSHPIwgInfo.QueryDwgInfs.QueryDwgInfs);
                        this.ParentSHPIwgInfo.NotifyDataGrids();
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnImportQueries", ex.Message);
            }
        }
        #endregion

        #region RefreshQueries
        private RelayCommand _refreshQueries;
        public ICommand RefreshQueries
        {
            get
            {
                if (_refreshQueries == null)
                {
                    _refreshQueries = new RelayCommand(param => this.OnRefreshQueries());
                }
                return _refreshQueries;
            }
        }

        public void OnRefreshQueries()
        {
            try
            {
                foreach (var queryDwgInfo in this.QueryDwgInfs)
                {
                    queryDwgInfo.RunQuery();
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnRefreshQueries", ex.Message);
            }
        }
        #endregion

        public void SortQueries()
        {
            // Names are ordered with the default string comparer, so the order follows the current
            // culture's rules.
            var linesSortedByName = this.QueryDwgInfs.OrderBy(x => x.QueryName).ToList();

            foreach (QueryDwgInfo s in linesSortedByName)
            {
                // Items are visited in sorted order and each is moved into its final slot, so the
                // slots before it are already settled. For example, with b,a,c: a moves from index
                // 1 to 0, giving a,b,c, and then b and c stay where they are. Using Move raises
                // move notifications rather than rebuilding the collection.
                this.QueryDwgInfs.Move(this.QueryDwgInfs.IndexOf(s), linesSortedByName.IndexOf(s));
            }
        }

    }
}
