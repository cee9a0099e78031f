/*
 * Reads shapefiles through the FDO SHP provider and turns their features into Civil 3D objects.
 * GetSHPFileInfo reads the class definition once for the attribute list, then walks every feature
 * to gather the distinct values of each attribute. ProcessSHPFile builds one filter for the file
 * from the setting set's logical query and spatial boundary. It runs each feature line and point
 * setting's query first, so every setting holds the ids that pass it, then reads the filtered
 * features once and hands each to ProcessFeature, which creates the object and stamps its property
 * sets. The static import-event name and dates must be set before ProcessSHPFile, because they go
 * onto the palette file and into each object's shapefile properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using AeccSHPImportExportApp.Creators;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using OSGeo.FDO;
using OSGeo.FDO.ClientServices;
using OSGeo.FDO.Commands;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Schema;

namespace AeccSHPImportExportApp.Connections
{
    /// <summary>
    /// The plug-in's access to shapefiles through the SHP provider: the attributes a file holds, and
    /// the import of its features into cogo points, feature lines and polylines.
    /// </summary>
    public class AeccSHPImportExportConnection
    {
        /// <summary>
        /// Provider name used both by the availability check and by every connection OpenConnection
        /// makes.
        /// </summary>
        private const string Provider = "OSGeo.SHP";
        /// <summary>
        /// The filter text and the feature reader both use this name, so the spatial test and the
        /// geometry read address the same property.
        /// </summary>
        private const string GeometryPropertyName = "Geometry";

        #region Current import

        /// <summary>
        /// The import event the objects of the current import are stamped with.
        /// </summary>
        public static string CurrentImportEventName { get; set; }

        /// <summary>
        /// The date of the current import event, shared by all its files.
        /// </summary>
        public static DateTime ImportDateTime { get; set; }

        /// <summary>
        /// The last-write time of the shapefile being imported.
        /// </summary>
        public static DateTime CurrentSHPFileDateTime { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// True when the SHP provider can be connected to.
        /// </summary>
        public static bool GetProvider()
        {
            // Only FDO's own exceptions are caught and turned into false; any other exception
            // reaches the caller.
            try
            {
                // The connection is created but never opened, and both it and the manager are
                // disposed before returning.
                using (IConnectionManager connManager = FeatureAccessManager.GetConnectionManager())
                using (connManager.CreateConnection(Provider))
                {
                    return true;
                }
            }
            catch (OSGeo.FDO.Common.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The attributes a shapefile holds, with their types and the distinct values found for each.
        /// </summary>
        public static SHPAttributesFound GetSHPFileInfo(string shpPathAndFileName)
        {
            // The connection and reader are disposed when their block ends, so found is complete
            // before it is returned.
            var found = new SHPAttributesFound();
            found.SHPFileNameAndPath = shpPathAndFileName;
            using (IConnection connection = OpenConnection(shpPathAndFileName))
            using (IFeatureReader reader = Select(connection, shpPathAndFileName, ""))
            {
                // A null reader gives the schema's attributes without values, so the attribute
                // list is filled even when the file holds no features.
                found.SHPAttributes.AddRange(ReadAttributes(null, reader.GetClassDefinition()));
                while (reader.ReadNext())
                {
                    foreach (SHPAttribute att in ReadAttributes(reader, reader.GetClassDefinition()))
                    {
                        // Null values are skipped and a value already in the attribute's list is
                        // not added again, so each list ends up with distinct non-null values.
                        List<object> values = found.GetAttList(att.AttributeName);
                        if (att.AttributeValue != null && !values.Contains(att.AttributeValue))
                            values.Add(att.AttributeValue);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Imports one shapefile: the features that pass the setting set's query for the file (and the
        /// spatial filter, whose BufferPointsList holds the boundary's vertices as "x y, x y, ...") become
        /// cogo points or feature lines by the highest-priority point or feature line setting whose query
        /// they pass, or by the setting set's defaults. Each object gets its property sets and the
        /// shapefile information, and is added to the returned palette file; the new points are then put in
        /// their point groups. Returns null when the file can't be read or nothing was made.
        /// </summary>
        public static SHPFile ProcessSHPFile(ImportFileInfo fileInfo, AllSettings cmdSettings, SHPImportEvent importEvent)
        {
            // The import date and file date come from the static properties, so they must be set
            // before this call.
            var shpFile = new SHPFile(importEvent)
            {
                SHPFileName = fileInfo.FileName,
                SHPPathAndFile = fileInfo.PathAndFileName,
                ImportDate = ImportDateTime,
                SHPFileDate = CurrentSHPFileDateTime
            };
            FeatureLineSettings flSettings = cmdSettings.GetFeatureLineSettingsByFileName(fileInfo.FileName);
            PointSettings ptSettings = cmdSettings.GetCogoPointSettingsByFileName(fileInfo.FileName);
            // Called once per file, before any feature of it is processed.
            CreatorsBase.RestartNumberting();
            // A fresh list, so the point-group pass after the feature loop sees only the points of
            // this file.
            CreatorsCogoPoint.PointsCreated = new List<ExpandoObject>();
            try
            {
                // Definitions are added before any object is created, so the stamping in
                // ProcessFeature finds them in the drawing.
                AddPropertySetDefinitions(cmdSettings.PropSetsInfo);
                using (IConnection connection = OpenConnection(fileInfo.PathAndFileName))
                {
                    // Built once per file; for an alignment buffer it also rewrites
                    // cmdSettings.BufferPointsList as a side effect.
                    string fileFilter = GetFileFilter(cmdSettings, fileInfo);
                    // Each setting's query runs before the main read, since the feature matching
                    // needs IdsFound already filled; Distinct keeps a setting found in both lists
                    // from being queried twice.
                    foreach (SHPSetting setting in flSettings.FeatLineSettings.Cast<SHPSetting>().Concat(ptSettings.CogoPointSettings).Distinct())
                    {
                        RunSettingQuery(connection, fileInfo, fileFilter, setting);
                    }

                    // The main read uses only the file filter, not any setting's query, so
                    // features that pass no setting's query are still read and can fall back to
                    // the defaults.
                    using (IFeatureReader reader = Select(connection, fileInfo.PathAndFileName, fileFilter))
                    {
                        ClassDefinition classDef = reader.GetClassDefinition();
                        // Attributes read without a reader give names and types only, which is all
                        // the row type needs.
                        var queryProperties = ReadAttributes(null, classDef)
                            .Select(a => new QueryObjectProperty { PropertyName = a.AttributeName, ObjectType = a.PropType }).ToList();
                        Dictionary<string, Type> queryFields = QueryObjectBuilder.GetQueryFields(queryProperties);
                        // PointNumber is added after GetQueryFields, which has already added
                        // PointObjId whenever there is at least one field.
                        queryFields[CreatorsCogoPoint.PointNumber] = typeof(uint);
                        var queryObjBuilder = new QueryObjectBuilder(queryFields);
                        while (reader.ReadNext())
                        {
                            ProcessFeature(reader, classDef, fileInfo, cmdSettings, flSettings, ptSettings, queryObjBuilder, shpFile);
                        }

                        // Rows are only built after the loop, from the expandos the point creator
                        // recorded, so each created point becomes one typed row.
                        IList createdPoints = queryObjBuilder.GetObjectList();
                        foreach (ExpandoObject pt in CreatorsCogoPoint.PointsCreated)
                        {
                            createdPoints.Add(QueryObjectBuilder.CreateQueryObject(queryObjBuilder, pt));
                        }
                        // Point groups are assigned only when this file produced at least one
                        // point.
                        if (createdPoints.Count > 0)
                            CreatorsCogoPoint.AssignPointGroups(cmdSettings, createdPoints);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside a single feature is logged against the file path and the
                // whole file yields null.
                Logger.AddErrorMessage("ProcessSHPFile", ex.Message, fileInfo.PathAndFileName);
                return null;
            }
            // Null also when every feature was filtered out or skipped, so callers cannot tell an
            // empty result from a failure by the return value alone.
            return (shpFile.PointCount + shpFile.FeatureLineCount) > 0 ? shpFile : null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The manager is disposed on return but the opened connection is not; the caller owns it
        /// and disposes it.
        /// </summary>
        private static IConnection OpenConnection(string shpPathAndFileName)
        {
            using (IConnectionManager connManager = FeatureAccessManager.GetConnectionManager())
            {
                IConnection connection = connManager.CreateConnection(Provider);
                // DefaultFileLocation points the provider at the single file being read.
                connection.ConnectionString = "DefaultFileLocation=" + shpPathAndFileName;
                connection.Open();
                return connection;
            }
        }

        private static IFeatureReader Select(IConnection connection, string shpPathAndFileName, string filter)
        {
            var select = (ISelect)connection.CreateCommand(CommandType.Select);
            // The feature class is the file name without extension, e.g. "C:\data\roads.shp" gives
            // "roads".
            select.SetFeatureClassName(Path.GetFileNameWithoutExtension(shpPathAndFileName));
            select.SetFilter(filter);
            return select.Execute();
        }

        /// <summary>
        /// The query the setting set holds for this file, and the spatial filter; for objects along
        /// an alignment its boundary is the band between the stations, built here.
        /// </summary>
        private static string GetFileFilter(AllSettings cmdSettings, ImportFileInfo fileInfo)
        {
            // Starts empty; FirstOrDefault gives null when the set has no query for this file,
            // which the final ?? turns back into "".
            string filter = "";
            if (cmdSettings.CurrentSettingSet.UseLogicalQuery)
            {
                filter = cmdSettings.CurrentSettingSet.LogicalQueryHldr.LogicalQueries
                    .Where(q => q.SHPFileName == fileInfo.FileName).Select(q => q.QuerySHP).FirstOrDefault();
            }
            // With an alignment buffer the stored boundary is replaced by the band built from the
            // current stations and buffer.
            if (cmdSettings.GeoFilter == GeoFilterType.Buffer && !string.IsNullOrEmpty(cmdSettings.AlignmentName))
            {
                cmdSettings.BufferPointsList = FilterSettings.GetAlignmentBoundary(cmdSettings.AlignmentName, cmdSettings.CurrentSettingSet,
                    cmdSettings.StartStation, cmdSettings.EndStation, cmdSettings.AlignmentBuffer);
            }
            // GeoFilter All leaves out the spatial part even when a boundary is stored.
            if (cmdSettings.GeoFilter != GeoFilterType.All && !string.IsNullOrEmpty(cmdSettings.BufferPointsList))
            {
                // E.g. BufferPointsList "0 0, 10 0, 10 10, 0 10, 0 0" gives Geometry INTERSECTS
                // GeomFromText('POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))'), joined to any logical
                // query.
                filter = AndFilter(filter, GeometryPropertyName + " INTERSECTS GeomFromText('POLYGON ((" + cmdSettings.BufferPointsList + "))')");
            }
            return filter ?? "";
        }

        private static string AndFilter(string first, string second)
        {
            // A blank part is dropped, so a filter is never joined to an empty side.
            if (string.IsNullOrWhiteSpace(first)) return second;
            if (string.IsNullOrWhiteSpace(second)) return first;
            // E.g. "A = 1 OR B = 2" and "C > 3" give "(A = 1 OR B = 2) AND (C > 3)"; the
            // parentheses keep an OR from binding across the two parts.
            return "(" + first + ") AND (" + second + ")";
        }

        /// <summary>
        /// Finds the ids of the features that pass the setting's query, for MeetsRequirements.
        /// </summary>
        private static void RunSettingQuery(IConnection connection, ImportFileInfo fileInfo, string fileFilter, SHPSetting setting)
        {
            // The file filter narrows the setting's query, so IdsFound holds only features the
            // main read also returns.
            string filter = AndFilter(fileFilter, setting.SHPQuery);
            setting.IdsFound = new List<int>();
            using (IFeatureReader reader = Select(connection, fileInfo.PathAndFileName, filter))
            {
                // The first identity property is taken as the feature id, and its values are read
                // as Int32.
                setting.IdName = reader.GetClassDefinition().IdentityProperties[0].Name;
                while (reader.ReadNext())
                {
                    setting.IdsFound.Add(reader.GetInt32(setting.IdName));
                }
            }
            // The ids found and the exact filter text are logged per setting.
            Logger.AddQueryInfo(fileInfo.FileName, setting.IdsFound, filter);
        }

        private static void ProcessFeature(IFeatureReader reader, ClassDefinition classDef, ImportFileInfo fileInfo, AllSettings cmdSettings,
            FeatureLineSettings flSettings, PointSettings ptSettings, QueryObjectBuilder queryObjBuilder, SHPFile shpFile)
        {
            // This runs outside the try, so an exception while reading attributes or the id
            // reaches ProcessSHPFile's catch, not the per-feature one.
            List<SHPAttribute> atts = ReadAttributes(reader, classDef);
            int shpId = atts.First(a => a.IsIdentity).GetAttributeValueAsInt();
            try
            {
                // Features without geometry are skipped with nothing logged.
                if (reader.IsNull(GeometryPropertyName))
                    return;
                // Only points and line strings lead to an object; any other geometry type passes
                // through both branches and creates nothing.
                IGeometry geometry = new FgfGeometryFactory().CreateGeometryFromFgf(reader.GetGeometry(GeometryPropertyName));
                var propSetInfo = new List<PropertySetInformation>();
                ObjectId objId;
                if (geometry is IPoint)
                {
                    // The creator fills propSetInfo through the ref parameter, and StampProperties
                    // then applies it.
                    objId = CreatorsCogoPoint.ProcessPoint(geometry, cmdSettings, ptSettings, atts, ref propSetInfo, shpId, fileInfo.PathAndFileName, queryObjBuilder);
                    StampProperties(objId, atts, propSetInfo, DataSetObjType.CogoPoint, fileInfo);
                    shpFile.AddPointToPaletteData(DataSetObjType.CogoPoint, ref objId);
                }
                else if (geometry is ILineString)
                {
                    objId = CreatorsFeatureLine.ProcessLineString(geometry, cmdSettings, flSettings, atts, ref propSetInfo, shpId, fileInfo.PathAndFileName);
                    // A null id means the feature line creator made nothing, so stamping and
                    // counting are skipped; the point branch has no such check.
                    if (objId.IsNull)
                        return;
                    StampProperties(objId, atts, propSetInfo, DataSetObjType.FeatureLine, fileInfo);
                    shpFile.AddFeatureLineToPaletteData(DataSetObjType.FeatureLine, ref objId);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged with the file name and feature id, and the loop in
                // ProcessSHPFile goes on with the next feature.
                Logger.AddErrorMessage("ProcessSHPFile", ex.Message, fileInfo.FileName + " " + shpId);
            }
        }

        /// <summary>
        /// Adds the definitions of the setting set's property-sets file (none without a file) that the
        /// drawing lacks, as ImportSHPPropertySetFromXML does, so the rules' property sets take them.
        /// </summary>
        private static void AddPropertySetDefinitions(PropertySetDWGInfo propSetsInfo)
        {
            // Without a property-sets file nothing is added.
            if (propSetsInfo == null)
                return;
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                using (DictionaryPropertySetDefinitions propDefDict = new DictionaryPropertySetDefinitions(db))
                {
                    // Only definitions whose names the drawing lacks are added; existing ones are
                    // left as they are.
                    foreach (PropertySetDwgDefinitionInfo psDef in propSetsInfo.PropSetInfo.Where(p => !propDefDict.Has(p.Name, tr)))
                    {
                        using (PropertySetDefinition propertySetDef = new PropertySetDefinition())
                        {
                            psDef.AssignDataToPropertySetDefinition(propertySetDef);
                            propDefDict.AddNewRecord(psDef.Name, propertySetDef);
                            // Registering with the transaction after adding the record lets the
                            // commit write the new definition.
                            tr.AddNewlyCreatedDBObject(propertySetDef, true);
                        }
                    }
                }
                // Committed even when no definition was added.
                tr.Commit();
            }
        }

        private static void StampProperties(ObjectId objId, List<SHPAttribute> atts, List<PropertySetInformation> propSetInfo, DataSetObjType objType, ImportFileInfo fileInfo)
        {
            // The property sets are named from the file name without its extension.
            PropertySetTools.SetProperties(objId, atts, propSetInfo, objType, Path.GetFileNameWithoutExtension(fileInfo.FileName));
            // The file name, file date, folder and import event go on each object, which
            // FillSHPFileInfo later reads back.
            PropertySetTools.SetSHPFileProperties(objId, fileInfo.FileName, CurrentSHPFileDateTime, objType,
                Path.GetDirectoryName(fileInfo.PathAndFileName), CurrentImportEventName);
        }

        /// <summary>
        /// The data properties of the class as attributes, with the values of the reader's current
        /// feature (none without a reader).
        /// </summary>
        private static List<SHPAttribute> ReadAttributes(IFeatureReader reader, ClassDefinition classDef)
        {
            var atts = new List<SHPAttribute>();
            // Only data properties become attributes, so the geometry property is left out; the
            // order follows the schema.
            foreach (DataPropertyDefinition prop in classDef.Properties.OfType<DataPropertyDefinition>())
            {
                var att = new SHPAttribute
                {
                    AttributeName = prop.Name,
                    DataType = prop.DataType,
                    IsIdentity = classDef.IdentityProperties.Contains(prop)
                };
                // With no reader, or a null value, AttributeValue stays unset.
                if (reader != null && !reader.IsNull(prop.Name))
                {
                    switch (prop.DataType)
                    {
                        case DataType.DataType_Boolean: att.AttributeValue = reader.GetBoolean(prop.Name); break;
                        case DataType.DataType_Byte: att.AttributeValue = reader.GetByte(prop.Name); break;
                        case DataType.DataType_DateTime: att.AttributeValue = reader.GetDateTime(prop.Name); break;
                        case DataType.DataType_Int16: att.AttributeValue = reader.GetInt16(prop.Name); break;
                        case DataType.DataType_Int32: att.AttributeValue = reader.GetInt32(prop.Name); break;
                        case DataType.DataType_Int64: att.AttributeValue = reader.GetInt64(prop.Name); break;
                        case DataType.DataType_Single: att.AttributeValue = reader.GetSingle(prop.Name); break;
                        // Decimal fields are read with GetDouble, so their values arrive as
                        // double.
                        case DataType.DataType_Decimal:
                        case DataType.DataType_Double: att.AttributeValue = reader.GetDouble(prop.Name); break;
                        // Any other type, including strings, is read as text.
                        default: att.AttributeValue = reader.GetString(prop.Name); break;
                    }
                }
                atts.Add(att);
            }
            return atts;
        }

        #endregion
    }
}
