/*
 * Backs the shapefile export window and turns selected points or curves into export records with
 * coordinates and attribute values. The constructor seeds the three curve distances and the number
 * format from the active drawing's Civil settings, while the UI sets ObjIdsToExport and its
 * commands fill in the file path and distances. CollectPropertySetInformation must run first: it
 * builds the checkable tree of object properties and matching property set definitions in
 * AttributeDataInformation. ProcessObjIdsToExportObjs then reads the checked leaves into
 * PropertyFieldsDictionary and builds one SHPIExportObject per id, all from that shared field
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AcadUtilities.Extensions;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Curve = Autodesk.AutoCAD.DatabaseServices.Curve;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Exception = System.Exception;

namespace AeccSHPImportExportApp.Export
{
    public class SHPExportInformation : BaseViewModel
    {

        /// <summary>
        /// These names label the built-in tree nodes and route checked leaves in GetPropertyFields;
        /// a drawing property set with the same name would be routed as the built-in node.
        /// </summary>
        public const string CogoPointUDPSetName = "Cogo Point UDP";
        public const string CogoPointPropertySetName = "Cogo Point Properties";
        public const string FeatureLinePropertySetName = "Feature Line Properties";

        /// <summary>
        /// Command parameters that the distance buttons pass to SelectDistance; OnSelectDistance
        /// matches them by exact string.
        /// </summary>
        private const string MidOrdinateDistanceCmdName = "MidOrdinateDistanceCmdName";
        private const string MidOrdinateDistanceSmallCmdName = "MidOrdinateDistanceSmallCmdName";
        private const string MaxRadiusDistanceCmdName = "MaxRadiusDistanceCmdName";

        private List<ObjectId> _objIdsToExport;
        private string _exportPathAndFile;

        private double _midOrdinateDistance;
        private bool _useSmallMidOrdinateDistance;
        private double _midOrdinateSmallDistance;
        private double _maxSmallCurveRadius;
        private string _errorMessage;

        /// <summary>
        /// Never returns null: an empty list is created on first read, and assigning a new list
        /// raises change notification.
        /// </summary>
        public List<ObjectId> ObjIdsToExport
        {
            get
            {
                if ( _objIdsToExport == null )
                    _objIdsToExport = new List<ObjectId>();
                return _objIdsToExport;
            }

            set
            {
                _objIdsToExport = value;
                NotifyPropertyChanged("ObjIdsToExport");
            }
        }
       
        /// <summary>
        /// Set at construction; it decides which property set definitions and object properties are
        /// offered: points when true, lines otherwise.
        /// </summary>
        public bool IsExportPoints { get; set; }

        /// <summary>
        /// Empty string until the save dialog returns a file; never null.
        /// </summary>
        public string ExportPathAndFile
        {
            get
            {
                if ( _exportPathAndFile == null )
                    _exportPathAndFile = "";
                return _exportPathAndFile;
            }

            set
            {
                _exportPathAndFile = value;
                NotifyPropertyChanged("ExportPathAndFile");
            }
        }
        /// <summary>
        /// Set from the breakline settings in the constructor or by the distance picker; changing
        /// it later does not update MidOrdinateSmallDistance or MaxSmallCurveRadius, which are
        /// derived from it only at construction.
        /// </summary>
        public double MidOrdinateDistance
        {
            get
            {
                return _midOrdinateDistance;
            }

            set
            {
                _midOrdinateDistance = value;
                NotifyPropertyChanged("MidOrdinateDistance");
            }
        }

       

        public bool UseSmallMidOrdinateDistance
        {
            get
            {
                return _useSmallMidOrdinateDistance;
            }

            set
            {
                _useSmallMidOrdinateDistance = value;
                NotifyPropertyChanged("UseSmallMidOrdinateDistance");
            }
        }

        public double MidOrdinateSmallDistance
        {
            get
            {
                return _midOrdinateSmallDistance;
            }

            set
            {
                _midOrdinateSmallDistance = value;
                NotifyPropertyChanged("MidOrdinateSmallDistance");
            }
        }
        public double MaxSmallCurveRadius
        {
            get
            {
                return _maxSmallCurveRadius;
            }

            set
            {
                _maxSmallCurveRadius = value;
                NotifyPropertyChanged("MaxSmallCurveRadius");
            }
        }
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Replaced on each CollectPropertySetInformation call; the UI checks and unchecks its
        /// nodes and GetPropertyFields reads them.
        /// </summary>
        public PropertySetInfoTreeViewModel AttributeDataInformation { get; set; }

        /// <summary>
        /// Rebuilt by ProcessObjIdsToExportObjs, with one entry per id in ObjIdsToExport, in the
        /// same order.
        /// </summary>
        public List<SHPIExportObject> ExportObjs { get; set; }

        /// <summary>
        /// Composite format string built in the constructor, for example {0:F3}.
        /// </summary>
        public string NumberFormat { get; set; }

        /// <summary>
        /// Created once in the constructor; its point, UDP, feature line and property set property
        /// lists supply both the tree leaves and the lookups in GetPropertyFields.
        /// </summary>
        public QueryDwgObjects QueryDwgObjs { get; set; }

        //Mapping of ObjectProperty Name (key) and all the ObjectProperty that have that name (Value)
        public Dictionary<string, List<QueryObjectProperty>> PropertyFieldsDictionary { get; set; }

        /// <summary>
        /// The export window's buttons: choose the shapefile, and pick a distance (the parameter
        /// names the distance by its command-name constant).
        /// </summary>
        public System.Windows.Input.ICommand SelectFileRequest => _selectFileRequest ??= new RelayCommand(param => OnSelectFileRequest());
        /// <summary>
        /// Each command is created on first access through ??= and reused afterwards.
        /// </summary>
        public System.Windows.Input.ICommand SelectDistance => _selectDistance ??= new RelayCommand(param => OnSelectDistance(param));
        private RelayCommand _selectFileRequest;
        private RelayCommand _selectDistance;

        public SHPExportInformation(bool isPointsToExport):base((BaseViewModel)null)
        {
            // Reads the active Civil document's settings, so an active Civil drawing is required
            // when this is constructed.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            Autodesk.Civil.Settings.SettingsSurface settingsSurface = civilDoc.Settings.GetSettings<Autodesk.Civil.Settings.SettingsSurface>();
            var settingsCmdAddSurfaceBreaklines = civilDoc.Settings.GetSettings<Autodesk.Civil.Settings.SettingsCmdAddSurfaceBreaklines>();
            // Derived distances: a mid-ordinate distance of 0.1 gives a small distance of 0.01 and
            // a maximum small-curve radius of 10.
            MidOrdinateDistance = settingsCmdAddSurfaceBreaklines.DataOptions.MidOrdinateDistance.Value;
            MidOrdinateSmallDistance = MidOrdinateDistance/10;
            MaxSmallCurveRadius = MidOrdinateDistance * 100;

            // With a surface distance precision of 3 this yields {0:F3}, which formats 1.23456 as
            // 1.235.
            NumberFormat = "{0:F" + settingsSurface.Distance.Precision.Value.ToString() + "}";

            QueryDwgObjs = new QueryDwgObjects();
            ExportObjs = new List<SHPIExportObject>();
            PropertyFieldsDictionary = new Dictionary<string, List<QueryObjectProperty>>();

            IsExportPoints = isPointsToExport;
        }

        /// <summary>
        /// Collect the Point\FeatureLine properties and models, to use on the UI and export later, the property fields are filled diferently,
        /// but in the end all property fields are collected into this.AttributeDataInformation
        /// </summary>
        public void CollectPropertySetInformation()
        {
            // Creates the tree, though FillPropertySetInformation replaces it with a new one
            // before filling it.
            AttributeDataInformation = new PropertySetInfoTreeViewModel();
            // Get Property Set Definitions info
            var propSetDwgInfo = HostApplicationServices.WorkingDatabase.GetPropertySetInformation("Settings");


            //Fill the object properties, the property sets and UDP's
            FillPropertySetInformation(propSetDwgInfo);

            var processedPSetNames = new List<string>();

            // Pre-checks every property set node whose name matches a property key found on any
            // selected object; processedPSetNames keeps each name from being searched again, so
            // when two lines carry the same set only the first does the lookup.
            foreach (var objId in ObjIdsToExport)
            {
                // objId.GetObject uses the top transaction, so the caller must have one open.
                var properties = objId.GetObject(OpenMode.ForRead).GetProperties();

                foreach (var attProp in properties)
                {
                    if (!processedPSetNames.Contains(attProp.Key))
                    {
                        // Keys are matched against tree node names, so only keys that name an
                        // offered node check anything.
                        var att = AttributeDataInformation.PropSetInfo.Where(a => a.AttName == attProp.Key).FirstOrDefault();

                        if (att != null)
                        {
                            processedPSetNames.Add(attProp.Key);
                            att.IsChecked = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// From the property set definitions get the property set names and check property options names
        /// </summary>
        /// <param name="propSetDwgInfo"></param>
        private void FillPropertySetInformation(PropertySetDWGInfo propSetDwgInfo)
        {
            // Starts a fresh tree and adds the object-property nodes first, so they come before
            // the drawing's property set nodes in PropSetInfo.
            AttributeDataInformation = new PropertySetInfoTreeViewModel();

            FillObjectProperties(QueryDwgObjs);


            // Definitions that do not apply to the chosen object kind are skipped by the filters
            // below; a definition that applies to all objects is always kept.
            foreach (PropertySetDwgDefinitionInfo propInfo in propSetDwgInfo.PropSetInfo)
            {
                if (IsExportPoints)
                {
                    // For points the filter accepts the CogoPoint runtime class name or the names
                    // Cogo Point or Point.
                    if(false == (propInfo.AppliesToFilter.Contains(RXObject.GetClass(typeof(CogoPoint)).Name) ||
                                 propInfo.AppliesToFilter.Contains("Cogo Point") ||
                                 propInfo.AppliesToFilter.Contains("Point") ||
                                 propInfo.AppliesToAll) )
                       continue;
                }
                else
                {
                    // For lines it accepts the runtime class names of Polyline, Polyline2d,
                    // Polyline3d and FeatureLine, or the name Featureline.
                    if(false == (propInfo.AppliesToFilter.Contains(RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline)).Name) ||
                                 propInfo.AppliesToFilter.Contains(RXObject.GetClass(typeof(Polyline2d)).Name) ||
                                 propInfo.AppliesToFilter.Contains(RXObject.GetClass(typeof(Polyline3d)).Name) ||
                                 propInfo.AppliesToFilter.Contains(RXObject.GetClass(typeof(FeatureLine)).Name) ||
                                 propInfo.AppliesToFilter.Contains("Featureline") ||
                                 propInfo.AppliesToAll) )
                       continue;
                }

                // Property set nodes start unchecked; CollectPropertySetInformation later checks
                // those actually attached to a selected object.
                var attPropSettings = new PropertySetInfoTreeView();
                attPropSettings.AttName = propInfo.Name;
                attPropSettings.IsChecked = false;

                foreach (PropertyDwgDefinitionInfo item in propInfo.Definitions)
                {
                    var attType = new PropertySetAttInfoTreeView();
                    attType.Parent = attPropSettings;
                    // Property set members are added with UseName false, while object-property
                    // members in FillObjectProperties use true.
                    attType.UseName = false;
                    attType.AttName = item.Name;
                    attPropSettings.PropSetNames.Add(attType);
                }

                AttributeDataInformation.PropSetInfo.Add(attPropSettings);
            }
        }


        /// <summary>
        /// Adds the built-in node for the chosen object kind, checked by default, with one leaf per
        /// property from the query object.
        /// </summary>
        private void FillObjectProperties(QueryDwgObjects QueryDwgObjs)
        {
            //Fill information from the DWG OBJECT
            if (this.IsExportPoints)
            {
                var pointAttPropSettings = new PropertySetInfoTreeView();
                pointAttPropSettings.AttName = CogoPointPropertySetName;

                // Each leaf is named by DisplayPropertyName, which GetPropertyFields later uses to
                // find the query property again.
                foreach (QueryObjectProperty item in QueryDwgObjs.PointProperties)
                {
                    var attType = new PropertySetAttInfoTreeView();
                    attType.Parent = pointAttPropSettings;
                    attType.UseName = true;
                    attType.AttName = item.DisplayPropertyName;
                    pointAttPropSettings.PropSetNames.Add(attType);
                }

                pointAttPropSettings.IsChecked = true;

                AttributeDataInformation.PropSetInfo.Add(pointAttPropSettings);

                // The UDP node is added only when the drawing has user-defined point properties,
                // and it starts unchecked.
                if (QueryDwgObjs.UDPProperties.Count > 0)
                {
                    var pointAttPropUDPSettings = new PropertySetInfoTreeView();
                    pointAttPropUDPSettings.AttName = CogoPointUDPSetName;
                    pointAttPropUDPSettings.IsChecked = false;

                    foreach (QueryObjectProperty item in QueryDwgObjs.UDPProperties)
                    {
                        var attType = new PropertySetAttInfoTreeView();
                        attType.Parent = pointAttPropUDPSettings;
                        attType.UseName = false;
                        attType.AttName = item.DisplayPropertyName;
                        pointAttPropUDPSettings.PropSetNames.Add(attType);
                    }

                    AttributeDataInformation.PropSetInfo.Add(pointAttPropUDPSettings);
                }
            }
            else
            {
                var customFeatureAttPropSettings = new PropertySetInfoTreeView();
                customFeatureAttPropSettings.AttName = FeatureLinePropertySetName;
                customFeatureAttPropSettings.IsChecked = true;

                foreach (QueryObjectProperty item in QueryDwgObjs.FeatureLineProperties)
                {
                    var attType = new PropertySetAttInfoTreeView();
                    attType.Parent = customFeatureAttPropSettings;
                    attType.UseName = true;
                    attType.AttName = item.DisplayPropertyName;
                    customFeatureAttPropSettings.PropSetNames.Add(attType);
                }
                customFeatureAttPropSettings.IsChecked = true;
                AttributeDataInformation.PropSetInfo.Add(customFeatureAttPropSettings);
            }
        }

        /// <summary>
        /// Must run after CollectPropertySetInformation, since GetPropertyFields reads the
        /// AttributeDataInformation tree built there.
        /// </summary>
        public void ProcessObjIdsToExportObjs()
        {
            // Export objects and PropertyFieldsDictionary are rebuilt on each run, so a second run
            // starts from the fields checked now.
            ExportObjs = new List<SHPIExportObject>();
            PropertyFieldsDictionary = new Dictionary<string, List<QueryObjectProperty>>();

            GetPropertyFields();

           
            foreach (var objId in ObjIdsToExport)
            {
                // Each id yields exactly one record, whatever its kind.
                var item = new SHPIExportObject();

                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                // Chooses by runtime class name: Cogo points and AutoCAD points each give one
                // coordinate triple, and anything else is handled as a curve.
                switch (entity.ObjectId.ObjectClass.Name)
                {
                    //Point 
                    case "AeccDbCogoPoint":
                        var pt = entity as CogoPoint;
                        item.xCoordinates = new double[1];
                        item.yCoordinates = new double[1];
                        item.zCoordinates = new double[1];
                        // Easting, Northing and Elevation become x, y and z of a single-vertex
                        // record.
                        item.xCoordinates[0] = pt.Easting;
                        item.yCoordinates[0] = pt.Northing;
                        item.zCoordinates[0] = pt.Elevation;
                        GetPointProperties(item, pt);
                        break;

                    case "AcDbPoint":
                        var pt2d = entity as DBPoint;
                        item.xCoordinates = new double[1];
                        item.yCoordinates = new double[1];
                        item.zCoordinates = new double[1];
                        item.xCoordinates[0] = pt2d.Position.X;
                        item.yCoordinates[0] = pt2d.Position.Y;
                        item.zCoordinates[0] = pt2d.Position.Z;
                        GetPointProperties(item, pt2d);
                        break;

                    //FeatureLine
                    default:
                        var curve = entity as Curve;
                        // Vertex extraction receives this view model along with the curve and
                        // returns parallel x, y and z arrays.
                        curve.GetVerticesAsArrayLists(this,out double[] xCoordinates, out double[] yCoordinates, out double[] zCoordinates);
                        GetFeatureLineProperties(item, curve);

                        item.xCoordinates = xCoordinates;
                        item.yCoordinates = yCoordinates;
                        item.zCoordinates = zCoordinates;
                        break;
                }
                item.ExportEntity = entity;

                this.ExportObjs.Add(item);
            }
        }

        /// <summary>
        /// From property options, check the ones that are really selected and put them into a single dictionary, so all the points and lines
        /// will have the same properties (if they apply) on the export
        /// </summary>
        private void GetPropertyFields()
        {
            // Scans each set whose IsChecked is not false and resolves each leaf checked true back
            // to its query property: built-in point, UDP and feature line leaves by display name,
            // other sets by both set name and property name.
            foreach (var attPropSet in AttributeDataInformation.PropSetInfo)
            {
                if( attPropSet.IsChecked != false)
                {
                    if (attPropSet.AttName == CogoPointPropertySetName)
                    {
                        foreach (var attProp in attPropSet.PropSetNames)
                        {
                            if(attProp.IsChecked == true)
                            { 
                                // FirstOrDefault takes the first display-name match; a leaf with
                                // no match is ignored.
                                var property = QueryDwgObjs.PointProperties.Where(p=> p.DisplayPropertyName == attProp.AttName).FirstOrDefault();

                                if(property != null)
                                {
                                    AddPropertyInformation(property);
                                }
                            }
                        }
                    }else if(attPropSet.AttName == CogoPointUDPSetName)
                    {
                        foreach (var attProp in attPropSet.PropSetNames)
                        {
                            if(attProp.IsChecked == true)
                            { 
                                var property = QueryDwgObjs.UDPProperties.Where(p=> p.DisplayPropertyName == attProp.AttName).FirstOrDefault();

                                if(property != null)
                                {
                                    AddPropertyInformation(property);
                                }
                            }
                        }
                    }
                    else if (attPropSet.AttName == FeatureLinePropertySetName)
                    {
                        foreach (var attProp in attPropSet.PropSetNames)
                        {
                            if (attProp.IsChecked == true)
                            {
                                var property = QueryDwgObjs.FeatureLineProperties.Where(p=> p.DisplayPropertyName == attProp.AttName).FirstOrDefault();
                            
                                if(property != null)
                                {
                                    AddPropertyInformation(property);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attProp in attPropSet.PropSetNames)
                        {
                            if (attProp.IsChecked == true)
                            {
                                // A leaf named Elevation under a set named Survey matches only the
                                // property with set Survey and property Elevation, so equal
                                // property names in different sets stay apart here.
                                var property = QueryDwgObjs.PropertySetProperties.Where(p=> p.UDPClassificationNameOrPropertySetName == attPropSet.AttName && 
                                                                        p.PropertyName == attProp.AttName).FirstOrDefault();
                            
                                if(property != null)
                                {
                                    AddPropertyInformation(property);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups by PropertyName: two checked properties both named Elevation from different
        /// sources end up in one list under the key Elevation, and each later yields its own
        /// attribute with that name.
        /// </summary>
        private void AddPropertyInformation(QueryObjectProperty ptPropInfo)
        {
            if (PropertyFieldsDictionary.TryGetValue(ptPropInfo.PropertyName, out List<QueryObjectProperty> attInfos))
            {
                attInfos.Add(ptPropInfo);
            }
            else
            {
                attInfos = new List<QueryObjectProperty> { ptPropInfo };
                PropertyFieldsDictionary.Add(ptPropInfo.PropertyName, attInfos);
            }
        }

        /// <summary>
        /// Only an object whose exact type is DBPoint is read as an AutoCAD point; every other
        /// object is cast to CogoPoint.
        /// </summary>
        private void GetPointProperties(SHPIExportObject exportObj, DBObject x)
        {
            CogoPoint cogoPt = null;
            DBPoint p2d = null;
            if (x.GetType() == typeof(DBPoint))
            {
                p2d = x as DBPoint;
            }
            else
            {
                cogoPt = x as CogoPoint;
            }

            // Every point record walks the same grouped field list; whether an attribute is added
            // depends on the field's kind.
            foreach (var attDictionary in this.PropertyFieldsDictionary)
            {
                foreach (var attProp in attDictionary.Value)
                {
                    // Object properties are always added, even when the read value is null.
                    if (attProp.CivilObjType == CivilObjectType.Point)
                    {
                        var att = new SHPAttribute();
                        att.AttributeName = attProp.PropertyName;

                        if (cogoPt != null)
                        {
                            // GetPointProperty is given the whole query property, whereas the UDP
                            // reader below takes only the property name.
                            att.AttributeValue = cogoPt.GetPointProperty(attProp);
                        }
                        else
                        {
                            att.AttributeValue = p2d.GetPointProperty(attProp);
                        }

                        att.PropType = attProp.ObjectType;

                        exportObj.AttributesToExport.Add(att);
                    }
                    else if (attProp.CivilObjType == CivilObjectType.UDP)
                    {
                        var att = new SHPAttribute();

                        att.AttributeName = attProp.PropertyName;

                        // Only Cogo points have UDP values; for an AutoCAD point the attribute is
                        // still added with no value assigned.
                        if (cogoPt != null)
                        {
                            att.AttributeValue = cogoPt.GetPointUDPProperty(attProp.PropertyName);
                        }

                        att.PropType = attProp.ObjectType;

                        exportObj.AttributesToExport.Add(att);
                    }
                    else
                    {
                        var att = new SHPAttribute();

                        att.AttributeName = attProp.PropertyName;

                        if (cogoPt != null)
                        {
                            att.AttributeValue = cogoPt.GetPointPropertySet(attProp);
                        }
                        else
                        {
                            att.AttributeValue = p2d.GetPointPropertySet(attProp);
                        }

                        att.PropType = attProp.ObjectType;

                        // Every other field kind is read through the property set readers and
                        // added only when non-null, so an object without that set gets no
                        // attribute for it and records can differ in attribute count.
                        if (att.AttributeValue != null)
                        {
                            exportObj.AttributesToExport.Add(att);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Curves take feature line fields through GetFeatureLineProperty, added even when null,
        /// and every other field kind through GetPropertySet, added only when non-null.
        /// </summary>
        private void GetFeatureLineProperties(SHPIExportObject exportObj, Curve curve)
        {
            foreach (var attDictionary in this.PropertyFieldsDictionary)
            {
                foreach (var attProp in attDictionary.Value)
                {
                    if (attProp.CivilObjType == CivilObjectType.FeatureLine)
                    {
                        var att = new SHPAttribute();

                        att.AttributeName = attProp.PropertyName;
                        att.AttributeValue = curve.GetFeatureLineProperty(attProp);
                        att.PropType = attProp.ObjectType;
                        exportObj.AttributesToExport.Add(att);
                    }
                    else
                    {
                        var att = new SHPAttribute();

                        att.AttributeName = attProp.PropertyName;
                        att.AttributeValue = curve.GetPropertySet(attProp);
                        att.PropType = attProp.ObjectType;
                        
                        if(att.AttributeValue != null)
                            exportObj.AttributesToExport.Add(att);
                    }
                }
            }
        }

        /// <summary>
        /// Failures from the dialog are written through WriteErrorMessage instead of escaping from
        /// the command.
        /// </summary>
        private void OnSelectFileRequest()
        {
            try
            {
                GetPathAndFile();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnSelectFileRequest", ex.Message);
            }
        }


        /// <summary>
        /// Ask the user for the path and name of the shapefile to write
        /// </summary>
        public void GetPathAndFile()
        {
            // The dialog is disposed when the using block ends, whether or not a file was chosen.
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.Title = Resources.Save_File_As;
                saveFileDialog1.Filter = Resources.ESRI_Shapefile_shpshpAll_files_;
                // Choosing an existing file gives no overwrite prompt; cancelling leaves
                // ExportPathAndFile unchanged.
                saveFileDialog1.OverwritePrompt = false;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    ExportPathAndFile = saveFileDialog1.FileName;
                }
            }
        }

        /// <summary>
        /// Prompts the user for a distance and stores it in the setting that belongs to the button
        /// </summary>
        /// <param name="buttonName"></param>
        private void OnSelectDistance(object buttonName)
        {
            try
            {
                // A null parameter throws here and is logged by the catch below.
                var btnName = buttonName.ToString();
                // Editor.GetDistance lets the user type a value or pick two points; the leading
                // newline starts the prompt on a fresh command line.
                PromptDoubleResult pr = Application.DocumentManager.MdiActiveDocument.Editor.GetDistance("\n" + Resources.Specify_distance_);

                // Cancel or any other non-OK status leaves all three distances as they were.
                if (pr.Status != PromptStatus.OK)
                    return;


                // An unrecognised button name matches no case, so the picked distance is
                // discarded.
                switch (btnName)
                {
                case MidOrdinateDistanceCmdName:
                    MidOrdinateDistance = pr.Value;
                    break;
                case MidOrdinateDistanceSmallCmdName:
                    MidOrdinateSmallDistance = pr.Value;
                    break;
                case MaxRadiusDistanceCmdName:
                    MaxSmallCurveRadius = pr.Value;
                    break;
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnSelectDistance", ex.Message);
            }
        }
    }
}
