using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI.Palettes;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.Workers;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace AeccSHPImportExportApp.Palette
{
    /// <summary>
    /// This class is a model class directly bound to the main application GUI window, specifically DataGrid.  Methods are also included to do things such as 
    /// updating both SSHPFeatureLines and SSHPPoints collections after a new drawing is loaded, or after the user changes data options such as code, error tolerance,
    /// or even refreshed.<br/><br/>
    /// 
    /// Objects are bound to this model class in the main application GUI window (DataGrid).  Each object is a SSHPFile type, where the SSHPFile class is generalized to be a subset of all
    /// of the types of SSHP features.  In other words, all features are part of a SSHPFile.  Once a binding is initiated then any changes to the values bound to the GUI are reflected
    /// back to the underlying object.<br/><br/>
    /// 
    /// An example of a possible tree view might be:<br/>
    /// Query - Code = HGH - Error Tolerance = 0.01:  this entire description is the SHPFile class, using the GUI tree view as an example<br/>
    /// SHP File Directory Folder 1  :  this is a SHPFile class
    ///    SHP Filename 1  :  this is a SHPFile class that includes features lines and points class objects, hense the term, SSHP
    ///    SHP Filename 2  :  this is a SHPFile class
    /// SHP File Directory Folder 2 :  this is a SHPFile class
    ///    SHP Filename 3 : this is a SHPFile class
    ///    SHP Filename 4 : this is a SHPFile class<br/><br/>
    /// 
    /// The other classes are included by the SSHPFile class.  Once the user expands the tree, the associated feature lines bound to the GUI are the SSHPFile class features lines
    /// collection object, and the points displayed in the points tree view are bound to the GUI from the SSHPFile points collection object.
    /// </summary>
    public class SHPFile : BaseViewModel
    {
        /// <summary>
        /// Null if the parent is not a SHPImportEvent. Refresh, move and add all dereference it
        /// without a check.
        /// </summary>
        public SHPImportEvent ParentImportEvent => (_parent as SHPImportEvent);
        private string _shpFileName;
        /// <summary>
        /// Gets or sets the name for this SHP file.
        /// </summary>
        public string SHPFileName
        {
            get
            {
                return _shpFileName;
            }
            set
            {
                _shpFileName = value;
                NotifyPropertyChanged("SHPFileName");
            }
        }

        private System.DateTime _importDate;
        /// <summary>
        /// Gets of sets the import date for this SHP file.
        /// </summary>
        public System.DateTime ImportDate
        {
            get
            {
                return _importDate;
            }
            set
            {
                _importDate = value;
                NotifyPropertyChanged("ImportDate");
            }
        }

        private string _shpPathAndFile;
        /// <summary>
        /// Gets or sets the full path and filename for this SHP file.
        /// </summary>
        public string SHPPathAndFile
        {
            get
            {
                return _shpPathAndFile;
            }
            set
            {
                // Unlike the other setters this raises no change notification, so the UI does not
                // see path changes.
                _shpPathAndFile = value;
            }
        }

        private System.DateTime _shpFileDate;
        /// <summary>
        /// Gets or sets the file date from the user's computer for this SHP file.
        /// </summary>
        public System.DateTime SHPFileDate
        {
            get
            {
                return _shpFileDate;
            }
            set
            {
                _shpFileDate = value;
                NotifyPropertyChanged("SHPFileDate");
            }
        }

        private bool _needsRefreshing;
        /// <summary>
        /// Gets or sets a flag to mark whether this SHP file needs refreshing
        /// </summary>
        public bool NeedsRefreshing
        {
            get
            {
                return _needsRefreshing;
            }
            set
            {
                _needsRefreshing = value;
                NotifyPropertyChanged("NeedsRefreshing");
            }
        }

        /// <summary>
        /// Gets the object types that were imported for this SHP file.
        /// </summary>
        public System.Collections.IList ImportObjects
        {
            // One file holds one kind of import: feature lines when there are any, otherwise
            // points. A file with neither still shows an empty points node.
            get
            {
                // feature lines first as prime importer of data
                if (FeatureLineCount > 0)
                    return new CompositeCollection()
                        {
                            SHPFeatureLines
                        };

                // points second as prime importer of data
                return new CompositeCollection()
                        {
                            SHPPoints
                        };
            }
        }

        public SHPFeatureLines SHPFeatureLines { get; set; }

        public SHPPoints SHPPoints { get; set; }

        public string DisplayedImagePath
        {
            get
            {
                // Points take the icon priority when present, the reverse of the order used by
                // ImportObjects.
                if (PointCount > 0) return "pack://application:,,,/AeccSHPMain;component/Resources/point.ico";
                return "pack://application:,,,/AeccSHPMain;component/Resources/feature_line.ico";
            }
        }

        public double FeatureLineCount
        {
            get
            {
                // Counts are returned as double; the collections must already exist, as the
                // constructor guarantees, or this throws.
                return SHPFeatureLines.SHPFeatureLinesCollection.Count;
            }
        }

        public double PointCount
        {
            get
            {
                return SHPPoints.Points.Count;
            }
        }

        public SHPFile(SHPImportEvent parent) : base(parent)
        {
            // Both collections are created up front so the counts and AllObjectIds never meet null
            // right after construction.
            SHPFeatureLines = new SHPFeatureLines(this) { SHPFeatureLinesCollection = new System.Collections.ObjectModel.ObservableCollection<SHPFeatureLine>() };
            SHPPoints = new SHPPoints(this) { Points = new System.Collections.ObjectModel.ObservableCollection<SHPPoint>() };
        }

        private RelayCommand _zoomTo;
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
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    doc.Editor.ZoomToObjIds(AllObjectIds);
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnZoomTo", ex.Message);
            }
        }

        private RelayCommand _panTo;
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
                    doc.Editor.PanToObjectIds(AllObjectIds);
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnPanTo", ex.Message);
            }
        }

        private RelayCommand _select;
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
                    var ids = AllObjectIds;
                    doc.Editor.SetImpliedSelection(ids.ToArray());
                    Utils.FlushGraphics();
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnSelect", ex.Message);
            }
        }

        private RelayCommand _onRefresh;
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
                //USED FOR REMOVING DELETED POINTS BEGIN
                var pointstoRem = SHPPoints.Points.Where(p => (p.ObjId.IsValid == false || p.ObjId.IsErased == true)).ToList();
                foreach (var p in pointstoRem)
                {
                    _ = SHPPoints.Points.Remove(p);
                }
                //USED FOR REMOVING DELETED POINTS END

                //USED FOR REMOVING DELETED FEATURE LINES BEGIN
                var shpFeaturetoRem = SHPFeatureLines.SHPFeatureLinesCollection.Where(f => (f.ObjId.IsValid == false || f.ObjId.IsErased == true)).ToList();
                foreach (var f in shpFeaturetoRem)
                {
                    _ = SHPFeatureLines.SHPFeatureLinesCollection.Remove(f);
                }
                //USED FOR REMOVING DELETED FEATURE LINES END
                if ((PointCount + FeatureLineCount) == 0)
                {
                    //remove item from the gui
                    _ = ParentImportEvent.SSHPFiles.Remove(this);
                }
                else
                {
                    //refresh the gui
                    var parentDwg = ParentImportEvent.ParentImportEvents.ParentDwgInfo;
                    // The grids are rebound to this file's collections, so after a refresh they
                    // show only this file's rows.
                    parentDwg.DataGridPointItems = SHPPoints.Points;
                    parentDwg.DataGridFeatureLineItems = SHPFeatureLines.SHPFeatureLinesCollection;
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
            }
        }

        private RelayCommand _moveToEvent;
        public ICommand MoveToEvent
        {
            get
            {
                if (_moveToEvent == null)
                {
                    _moveToEvent = new RelayCommand((param) =>
                    {
                        OnMoveToEvent();
                    });
                }

                return _moveToEvent;
            }
        }
        public void OnMoveToEvent()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;

                // The dialog offers every other event as a target. The source is a copy of the
                // current event holding only the selected files, so unselected files never move.
                var mtieModel = new MoveToImportEventModel();
                var selImportEvent = (_parent as SHPImportEvent);
                foreach (var importEvent in (selImportEvent._parent as SHPImportEvents).SHPImportEventsCollection)
                {
                    if (importEvent != selImportEvent)
                    {
                        mtieModel.ImportEventsTo.Add(importEvent);
                    }
                    else
                    {
                        // This is a new event object, so the real event's SSHPFiles list stays
                        // unchanged while the dialog runs.
                        var importEvt = new SHPImportEvent(importEvent._parent as SHPImportEvents);
                        foreach (var shp in importEvent.SSHPFiles)
                        {
                            if (shp.IsSelected) importEvt.SSHPFiles.Add(shp);
                        }

                        importEvt.ImportEventName = importEvent.ImportEventName;

                        mtieModel.ImportEventsFrom.Add(importEvt);
                    }
                }

                // With only one event there is no target, and CurrentImportEventTo stays unset
                // unless the dialog sets it.
                if (mtieModel.ImportEventsTo.Any())
                    mtieModel.CurrentImportEventTo = mtieModel.ImportEventsTo[0];

                if (WindowUtility.ShowModalWindow(new MoveToImportEventWindow(mtieModel)) == true)
                {
                    using (doc.LockDocument())
                    {
                        // The renames run in one transaction, committed only after every file is
                        // done; an exception before Commit rolls all of them back.
                        using (var aTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            foreach (var iFrom in mtieModel.ImportEventsFrom)
                            {
                                foreach (var shps in iFrom.SSHPFiles)
                                {
                                    shps.ProcessImportEventNameChange(mtieModel.CurrentImportEventTo.ImportEventName);
                                }
                            }

                            aTrans.Commit();
                        }

                        (((_parent as SHPImportEvent)._parent as SHPImportEvents)._parent as SHPDwgInfo).OnRefresh();

                        NotifyPropertyChanged("TreeViewChildren");
                        NotifyPropertyChanged("SHPImportEvents");
                    }
                }
            }
            catch (System.Exception ex)
            {
                _ = C3DRUtilities.WriteErrorMessage("OnMoveToEvent", ex.Message);
            }
        }

        /// <summary>
        /// Gets a list of all ObjectIds of the feature lines and points of this SHP file.
        /// </summary>
        public List<ObjectId> AllObjectIds
        {
            get
            {
                // Feature line ids come first, then point ids. Erased ids are not filtered out
                // here.
                var returnObjIds = new List<ObjectId>();
                var flObjIds = SHPFeatureLines.GetAllObjectIds();
                var ptObjIds = SHPPoints.GetAllObjectIds();
                returnObjIds.AddRange(flObjIds);
                returnObjIds.AddRange(ptObjIds);
                return returnObjIds;
            }
        }

        /// <summary>
        /// Gets a list of ObjectIds for the feature lines of this SHP file.
        /// </summary>
        public List<ObjectId> FeatureLineObjIds
        {
            get
            {
                return SHPFeatureLines.GetAllObjectIds();
            }
        }

        /// <summary>
        /// Returns the point objIds associated with a SSHPPoints object.
        /// </summary>
        /// <returns></returns>
        public List<ObjectId> GetPointObjIds()
        {
            return SHPPoints.GetAllObjectIds();
        }

        public void AddFeatureLineToPaletteData(DataSetObjType objType, ref ObjectId objIdCreated)
        {
            // The incoming objType is overwritten and never read again, so callers can pass any
            // value.
            objType = DataSetObjType.FeatureLine;
            var parentIE = (_parent as SHPImportEvent);
            //save the new feature line entity objId in the collection for future reference
            if (objIdCreated.IsValid && !objIdCreated.IsErased)
            {
                // Plain polylines from the import are stored as feature line rows too; the DXF
                // name decides which reader is used.
                if (objIdCreated.ObjectClass.DxfName.ToUpper() == "LWPOLYLINE" ||
                    objIdCreated.ObjectClass.DxfName.ToUpper() == "POLYLINE")
                {
                    var minElev = 0.0;
                    var len2D = 0.0;
                    var area = 0.0;
                    var maxElev = 0.0;
                    var maxGrade = 0.0;
                    var minGrade = 0.0;
                    var len3d = 0.0;
                    var layerName = "0";
                    // The DXF name POLYLINE is taken to be a Polyline3d here. A 2D heavy polyline
                    // would make the cast null and throw on the next line.
                    if (objIdCreated.ObjectClass.DxfName.ToUpper() == "POLYLINE")
                    {
                        var poly = objIdCreated.GetObject(OpenMode.ForRead) as Polyline3d;
                        poly.GetElevationParameters(out minElev, out maxElev, out minGrade, out maxGrade);
                        layerName = poly.Layer;
                        len3d = poly.Length;
                        // The 2D length is the length of the polyline projected onto the Z=0 plane.
                        Curve projected = poly.GetProjectedCurve(new Plane(Point3d.Origin, Vector3d.ZAxis), Vector3d.ZAxis);
                        len2D = projected.GetDistanceAtParameter(projected.EndParam);
                        // Area is only taken for closed 3D polylines; open ones keep 0.
                        if (poly.Closed)
                            area = poly.Area;
                    }
                    else
                    {
                        var plineCreated = objIdCreated.GetObject(OpenMode.ForRead) as Polyline;
                        layerName = plineCreated.Layer;
                        len3d = plineCreated.Length;
                        // A lightweight polyline is planar at one elevation, so the 2D and 3D
                        // lengths are the same, and min and max elevation are equal, giving zero
                        // grade. For example, a 100-unit polyline at elevation 12 gives Length2D =
                        // Length3D = 100 and MinElev = MaxElev = 12.
                        len2D = plineCreated.Length;
                        area = plineCreated.Area;
                        minElev = plineCreated.Elevation;
                        maxElev = plineCreated.Elevation;
                        minGrade = 0.0;
                        maxGrade = 0.0;
                    }

                    SHPFeatureLine featureLineCreated = new SHPFeatureLine(SHPFeatureLines)
                    {
                        ObjId = objIdCreated,
                        Area = Formatter.FormatArea(area),
                        ImportDate = ImportDate,
                        ImportEventName = parentIE.ImportEventName,
                        SHPFileDate = SHPFileDate,
                        SHPFileName = SHPFileName,
                        LayerName = layerName,
                        Length2D = Formatter.FormatDistance(len2D),
                        Length3D = Formatter.FormatDistance(len3d),
                        MaxElevation = Formatter.FormatElevation(maxElev),
                        MinGrade = Formatter.FormatGrade(minGrade),
                        MinimumElevation = Formatter.FormatElevation(minElev),
                        Name = "",
                        StyleName = ""
                    };

                    // MaxGrade is computed but never assigned to the row. Unlike the point path,
                    // no duplicate check is made, so a repeated call adds a second row for the
                    // same object.
                    SHPFeatureLines.SHPFeatureLinesCollection.Add(featureLineCreated);
                }
                else
                {
                    // Any other DXF name is treated as a Civil 3D FeatureLine; a different entity
                    // makes the cast null and throws.
                    SHPFeatureLine featureLineCreated = (objIdCreated.GetObject(OpenMode.ForRead) as FeatureLine).GetSSHPFileInfo(ImportDate, parentIE.ImportEventName, SHPFileDate, SHPFileName, SHPFeatureLines);
                    SHPFeatureLines.SHPFeatureLinesCollection.Add(featureLineCreated);
                }
            }
        }

        /// <summary>
        /// Adds data to the palette data for point objects not yet contained in the palette data.
        /// <param name="objType"></param>
        /// <param name="objIdCreated"></param>
        /// </summary>
        public void AddPointToPaletteData(DataSetObjType objType, ref ObjectId objIdCreated)
        {
            //save the new point entity objId in the collection for future reference
            if (objIdCreated.IsValid && !objIdCreated.IsErased)
            {
                var parentIE = (_parent as SHPImportEvent);
                var className = RXObject.GetClass(typeof(CogoPoint));
                // The DXF name is compared with the one registered for CogoPoint rather than a
                // literal string. Anything else is read as a DBPoint.
                if (objIdCreated.ObjectClass.DxfName == className.DxfName)
                {
                    var cpt = objIdCreated.GetObject(OpenMode.ForRead) as CogoPoint;
                    //save the new cogo point entity objId in the collection for future reference
                    SHPPoint cptCreated = cpt.GetSSHPFileInfo(ImportDate, parentIE.ImportEventName, SHPFileDate, SHPFileName, SHPPoints);
                    // Contains uses SHPPoint equality, so duplicates are skipped only if that type
                    // compares by value.
                    if (!SHPPoints.Points.Contains(cptCreated))
                    {
                        SHPPoints.Points.Add(cptCreated);
                    }

                }
                else
                {
                    //not a cogo point, e.g. a regular dbpoint?
                    var pt = objIdCreated.GetObject(OpenMode.ForRead) as DBPoint;
                    //save the new point entity objId in the collection for future reference
                    SHPPoint ptCreated = pt.GetSSHPFileInfo(ImportDate, parentIE.ImportEventName, SHPFileDate, SHPFileName, SHPPoints);
                    if (!SHPPoints.Points.Contains(ptCreated))
                    {
                        SHPPoints.Points.Add(ptCreated);
                    }
                }
            }
        }

        /// <summary>
        /// Called when an ImportEvent changes, then associated points and feature lines within scope of this SSHPFile class are updated.
        /// This function simply processes a call that can make a call to update both points and feature lines within scope of the callee.
        ///  The GUI is not updated, rather the entities are updated, of which the GUI listens to when they change, or not.
        /// </summary>
        /// <param name="newName">The new Import event name</param>
        public void ProcessImportEventNameChange(string newName)
        {
            // Only the objects' own records are renamed. The tree is not moved here; the caller
            // refreshes it afterwards.
            foreach (var pt in SHPPoints.Points)
            {
                pt.ProcessImportEventNameChange(newName);
            }

            foreach (var fl in SHPFeatureLines.SHPFeatureLinesCollection)
            {
                fl.ProcessImportEventNameChange(newName);
            }
        }

        /// <summary>
        /// Used to display the SHPFile name within a DataGrid in the main GUI window.  It is the overridden ToString member function of the SSHPFile object that 
        /// returns the string value (vs. the full SSHPFile path created in the drawing).
        /// </summary>
        public override string ToString()
        {
            return SHPFileName;
        }
    }
}
