/*
 * Builds the catalogs of properties a query can test, as QueryObjectProperty lists for points,
 * feature lines, point user-defined properties and property sets. The point and feature line lists
 * are fixed tables filled from resource strings, each entry with a value type. The UDP and
 * property set lists are read from the active drawing and can be rebuilt later. The constructor
 * fills all four lists. RefreshAvalableProperties and RefreshUDPandPropertySets rebuild only the
 * two drawing-based lists, and the latter also locks the document and adds property sets from xref
 * drawings in model space. Every list is sorted before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using AeccSHPImportExportApp.Properties;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using AeccSHPImportExportApp.Extensions;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Query
{
    public class QueryDwgObjects
    {
        /// <summary>
        /// Each refresh replaces these lists with new collections instead of changing them in
        /// place. Code that still holds an old collection keeps its old contents.
        /// </summary>
        public ObservableCollection<QueryObjectProperty> PointProperties { get; set; }
        public ObservableCollection<QueryObjectProperty> FeatureLineProperties { get; set; }
        public ObservableCollection<QueryObjectProperty> UDPProperties { get; set; }
        public ObservableCollection<QueryObjectProperty> PropertySetProperties { get; set; }

        public const string UserDataPropName = "z{232F050E-793A-4763-AE27-C5A5D6AC90F1}";

        /// <summary>
        /// All four lists are filled here. The UDP and property set reads need an active Civil
        /// document and an active drawing at construction time.
        /// </summary>
        public QueryDwgObjects()
        {
            this.LoadAvailableProperties();
        }

        /// <summary>
        /// Rebuilds only the drawing-based lists inside a transaction on the working database. It
        /// does not lock the document and does not search xrefs.
        /// </summary>
        public void RefreshAvalableProperties()
        {
            using (HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                UDPProperties = GetUDPProperties();
                PropertySetProperties = GetPropertySetProperties();
            }
        }

        private void LoadAvailableProperties()
        {
            PointProperties = GetPointProperties();
            FeatureLineProperties = GetFeatureLineProperties();
            UDPProperties = GetUDPProperties();
            PropertySetProperties = GetPropertySetProperties();
        }

        /// <summary>
        /// Each entry takes its resource key string as PropertyName and a second resource as its
        /// display name, and records the .NET type of its value. Entries whose key ends in Id are
        /// typed string and paired with display strings that end in Name.
        /// </summary>
        private ObservableCollection<QueryObjectProperty> GetPointProperties()
        {
            var ret = new List<QueryObjectProperty>();

            this.AddProperty(Resources.Convergence, Resources.Convergence, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.DescriptionFormat, Resources.Description_Format, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.Easting, Resources.Easting, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.Elevation, Resources.Elevation, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.ElevationOverride, Resources.Elevation_Override, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.FullDescription, Resources.Full_Description, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.FullDescriptionOverride, Resources.Full_Description_Override, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.GridEasting, Resources.Grid_Easting, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.GridNorthing, Resources.Grid_Northing, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.IsCheckedOut, Resources.Is_Checked_Out, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsLabelDragged, Resources.Is_Label_Dragged, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsLabelPinned, Resources.Is_Label_Pinned, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsLabelVisible, Resources.Is_Label_Visible, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsLocked, Resources.Is_Locked, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsMovable, Resources.Is_Movable, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsProjectPoint, Resources.Is_Project_Point, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.IsSurveyPoint, Resources.Is_Survey_Point, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.LabelLocation, Resources.Label_Location, CivilObjectType.Point, ret, typeof(Point3d));
            this.AddProperty(Resources.LabelRotation, Resources.Label_Rotation, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.LabelStyleId, Resources.Label_Style_Name, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.LabelStyleIdOverride, Resources.Label_Style_Name_Override, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.Latitude, Resources.Latitude, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.Location, Resources.Location, CivilObjectType.Point, ret, typeof(Point3d));
            this.AddProperty(Resources.Longitude, Resources.Longitude, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.MarkerRotation, Resources.Marker_Rotation, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.Northing, Resources.Northing, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.PointName, Resources.Point_Name, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.PointNumber, Resources.Point_Number, CivilObjectType.Point, ret, typeof(uint));
            this.AddProperty(Resources.PrimaryPointGroupId, Resources.Primary_Point_Group_Name, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.ProjectVersion, Resources.Project_Version, CivilObjectType.Point, ret, typeof(int));
            this.AddProperty(Resources.RawDescription, Resources.Raw_Description, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.RawDescriptionOverride, Resources.Raw_Description_Override, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.Scale, Resources.Scale, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.ScaleXY, Resources.Scale_XY, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.ScaleZ, Resources.Scale_Z, CivilObjectType.Point, ret, typeof(double));
            this.AddProperty(Resources.ShowToolTip, Resources.Show_Tool_Tip, CivilObjectType.Point, ret, typeof(bool));
            this.AddProperty(Resources.StyleId, Resources.Style_Name, CivilObjectType.Point, ret, typeof(string));
            this.AddProperty(Resources.StyleIdOverride, Resources.Style_Name_Override, CivilObjectType.Point, ret, typeof(string));

            // The list is sorted by PropertyName, not by display name, so the order shown can
            // differ from alphabetical order in the UI language.
            return new ObservableCollection<QueryObjectProperty>(ret.OrderBy(x => x.PropertyName).ToList());
        }

        private ObservableCollection<QueryObjectProperty> GetFeatureLineProperties()
        {
            var ret = new List<QueryObjectProperty>();

            this.AddProperty(Resources.Name, Resources.Feature_Line_Name, CivilObjectType.FeatureLine, ret, typeof(string));
            this.AddProperty(Resources.Description, Resources.Description, CivilObjectType.FeatureLine, ret, typeof(string));
            this.AddProperty(Resources.IsReferenceObject, Resources.Is_Reference_Object, CivilObjectType.FeatureLine, ret, typeof(bool));
            this.AddProperty(Resources.IsReferenceStale, Resources.Is_Reference_Stale, CivilObjectType.FeatureLine, ret, typeof(bool));
            this.AddProperty(Resources.StyleName, Resources.Style_Name, CivilObjectType.FeatureLine, ret, typeof(string));
            this.AddProperty(Resources.IsEditable, Resources.Is_Editable, CivilObjectType.FeatureLine, ret, typeof(bool));
            this.AddProperty(Resources.ElevationPointsCount, Resources.Elevation_Points_Count, CivilObjectType.FeatureLine, ret, typeof(int));
            this.AddProperty(Resources.Length2D, Resources.Length_2D, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.Length3D, Resources.Length_3D, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.MaxElevation, Resources.Maximum_Elevation, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.MaxGrade, Resources.Maximum_Grade, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.MinElevation, Resources.Minimum_Elevation, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.MinGrade, Resources.Minimum_Grade, CivilObjectType.FeatureLine, ret, typeof(double));
            this.AddProperty(Resources.PIPointsCount, Resources.PI_Points_Count, CivilObjectType.FeatureLine, ret, typeof(int));
            this.AddProperty(Resources.PointsCount, Resources.Points_Count, CivilObjectType.FeatureLine, ret, typeof(int));
            this.AddProperty(Resources.SiteId, Resources.Site_Name, CivilObjectType.FeatureLine, ret, typeof(string));

            // Sorted by PropertyName, the same ordering rule as the point list.
            return new ObservableCollection<QueryObjectProperty>(ret.OrderBy(x => x.PropertyName).ToList());
        }

        /// <summary>
        /// Reads the point UDPs defined in the active Civil document. Each entry's value type comes
        /// from the runtime type of that UDP's default value.
        /// </summary>
        private ObservableCollection<QueryObjectProperty> GetUDPProperties()
        {
            var ret = new ObservableCollection<QueryObjectProperty>();

            foreach (var udp in CivilApplication.ActiveDocument.PointUDPs)
            {
                // Null entries are skipped. Display names take the form "(UDP) class: name"; for
                // example, classification Survey and UDP Depth give "(UDP) Survey: Depth".
                if (udp != null)
                    this.AddUDPProperty(udp.Name, udp.ClassificationName, CivilObjectType.UDP, ret, udp.DefaultValue.GetType());
            }

            // Sorting by display name groups the UDPs by classification first and then by name.
            return new ObservableCollection<QueryObjectProperty>(ret.OrderBy(u => u.DisplayPropertyName).ToList());
        }

        /// <summary>
        /// Starts from the property sets of the active drawing returned by
        /// GetPropertySetInformation. With bSearchXref set, it also walks model space and adds the
        /// property sets of each xref drawing.
        /// </summary>
        private ObservableCollection<QueryObjectProperty> GetPropertySetProperties(bool bSearchXref = false)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            var ret = db.GetPropertySetInformation();

            if (bSearchXref)
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var btr = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                    foreach (var id in btr)
                    {
                        // Only block references placed directly in model space are checked. A
                        // reference whose definition is not an xref is ignored.
                        if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br)
                        {
                            var btr2 = (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead);
                            if (btr2.IsFromExternalReference)
                            {
                                // When no xref database is returned for a definition, that
                                // definition is skipped.
                                var db2 = btr2.GetXrefDatabase(false);
                                if (db2 != null)
                                {
                                    // No duplicates are removed: an xref inserted twice
                                    // contributes its property sets twice, and a set present in
                                    // both host and xref appears in both forms.
                                    foreach (var pr in db2.GetPropertySetInformation())
                                        ret.Add(pr);
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }

            // Sorted by display name, so host and xref entries are interleaved instead of grouped
            // by source.
            return new ObservableCollection<QueryObjectProperty>(ret.OrderBy(p => p.DisplayPropertyName).ToList());
        }

        /// <summary>
        /// Leaves UDPClassificationNameOrPropertySetName unset, whereas AddUDPProperty fills it
        /// with the classification name.
        /// </summary>
        private void AddProperty(string propName, string propDisplayName, CivilObjectType propType, List<QueryObjectProperty> props, Type objType)
        {
            QueryObjectProperty prop = new QueryObjectProperty
            {
                PropertyName = propName,
                CivilObjType = propType,
                DisplayPropertyName = propDisplayName,
                ObjectType = objType
            };

            props.Add(prop);
        }

        /// <summary>
        /// Unlike AddProperty, this stores the classification name and prefixes the display name,
        /// so UDP entries are marked as such wherever they are shown.
        /// </summary>
        private void AddUDPProperty(string udpName, string className, CivilObjectType propType, ObservableCollection<QueryObjectProperty> props, Type objType)
        {
            QueryObjectProperty prop = new QueryObjectProperty
            {
                PropertyName = udpName,
                CivilObjType = propType,
                DisplayPropertyName = "(UDP) " + className + ": " + udpName,
                UDPClassificationNameOrPropertySetName = className,
                ObjectType = objType
            };

            props.Add(prop);
        }

        /// <summary>
        /// Rebuilds the drawing-based lists with the active document locked and a transaction open
        /// on the working database. Passing true adds the property sets found in model-space xrefs
        /// to the list.
        /// </summary>
        public void RefreshUDPandPropertySets()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = HostApplicationServices.WorkingDatabase;

            using (doc.LockDocument())
            {
                using (db.TransactionManager.StartTransaction())
                {
                    this.UDPProperties = this.GetUDPProperties();
                    this.PropertySetProperties = this.GetPropertySetProperties(true);
                }
            }
        }
    }
}
