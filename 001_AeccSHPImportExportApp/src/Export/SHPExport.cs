/*
 * Exports drawing objects to a shapefile through the FDO SHP provider, then writes a .prj beside
 * it holding the current map's coordinate system. ExportObjIdsToSHP has the export information
 * turn its object ids into SHPIExportObject entries. CreateSHP then builds one feature class from
 * exportInfo.PropertyFieldsDictionary, applies it, reopens the connection and inserts one feature
 * per export object. CreatePRJ runs only when CreateSHP returns true. ShortenPropName fits
 * attribute names to ten characters twice: once while the schema is built and again for each
 * object at insert time. Collisions are settled by order, so inserted values reach the declared
 * fields only when names arrive in the same order in both passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Gis.Map.Platform;
using OSGeo.FDO.Commands;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.ClientServices;
using metageo = OSGeo.FDO.Geometry;
using OSGeo.FDO.Schema;
using OSGeo.FDO.Commands.Schema;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Expression;

namespace AeccSHPImportExportApp.Export
{
    public class SHPExport
    {
        /// <summary>
        /// Does nothing when exportInfo is null. isPoint fixes the geometry kind for the whole
        /// file: one point per object, or one line string per object.
        /// </summary>
        public static void ExportObjIdsToSHP(bool isPoint, SHPExportInformation exportInfo)
        {
            if (exportInfo == null)
            {
                return;
            }
            // Runs before CreateSHP, which reads exportInfo.ExportObjs and
            // PropertyFieldsDictionary.
            exportInfo.ProcessObjIdsToExportObjs();
            List<QueryObjectProperty> propertyFields = new List<QueryObjectProperty>();
            // A declined overwrite or a caught FDO error returns false, so no .prj is written in
            // that case.
            if (CreateSHP(exportInfo, isPoint))
            {
                CreatePRJ(exportInfo);
            }
        }
        /// <summary>
        /// Writes one feature class named after the target file into that file's folder, or into
        /// the active drawing's folder when the path has none. Needs an active document. False when
        /// the user keeps an existing file or the provider fails.
        /// </summary>
        private static bool CreateSHP(SHPExportInformation exportInfo, bool isPoint)
        {
            // The drawing's folder is only a fallback, but it is read on every call, so the active
            // document must exist even when the path has a folder.
            FileInfo fileInfo = new FileInfo(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.Document.Name);
            string shpFileName = Path.GetFileNameWithoutExtension(exportInfo.ExportPathAndFile);
            string shpDir = Path.GetDirectoryName(exportInfo.ExportPathAndFile);
            if (string.IsNullOrEmpty(shpDir))
            {
                shpDir = fileInfo.DirectoryName;
            }
            try
            {
                // Overwriting deletes the files of the shapefile set named shpFileName, and no other
                // file of that base name; declining returns before anything is written.
                if (File.Exists(shpDir + @"\" + shpFileName + ".shp"))
                {
                    if (MessageBox.Show(string.Format(Properties.Resources._0shp_exists_Overwrite, shpFileName), Properties.Resources.Shape_File_Exists, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        DirectoryInfo removeDir = new DirectoryInfo(shpDir);
                        // Extensions are compared in lower case, so "Name.SHP" is removed too.
                        // "Name.shp.xml" has the extension ".xml", so it is kept.
                        foreach (FileInfo tmpFile in removeDir.EnumerateFiles(shpFileName + ".*").Where(f => new[] { ".shp", ".shx", ".dbf", ".prj", ".cpg", ".idx" }.Contains(f.Extension.ToLowerInvariant())))
                        {
                            tmpFile.Delete();
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                
                // Both usings dispose the manager and the connection even when an FDO exception
                // leaves the block early. The connection string points the provider at shpDir,
                // where the files are made.
                using(OSGeo.FDO.IConnectionManager connManager = FeatureAccessManager.GetConnectionManager())
                using(OSGeo.FDO.Connections.IConnection connection = connManager.CreateConnection("OSGeo.SHP"))
                {
                    connection.ConnectionString = "DefaultFileLocation=" + shpDir;
                    connection.Open();
                    OSGeo.FDO.Commands.Schema.IApplySchema schemaCmd = (OSGeo.FDO.Commands.Schema.IApplySchema)connection.CreateCommand(CommandType.ApplySchema);
                    FeatureSchema schema = new FeatureSchema("NewSchema", "");
                    ClassCollection classDefs = schema.Classes;

                    // Create one feature class with a geometric property.
                    FeatureClass fc = new FeatureClass(shpFileName, "class description");
                    OSGeo.FDO.Schema.PropertyDefinitionCollection propertyDefs = fc.Properties;

                    //geometric property definition.
                    GeometricPropertyDefinition geomProp = new GeometricPropertyDefinition("Geometry", "geometry");
                    // Points carry Z but no measure. Curves carry both Z and measure. The insert
                    // loop below builds 3D positions only.
                    if (isPoint)
                    {
                        geomProp.GeometryTypes = (int)GeometricType.GeometricType_Point;
                        geomProp.HasElevation = true;
                        geomProp.HasMeasure = false;
                    }
                    else
                    {
                        geomProp.GeometryTypes = (int)GeometricType.GeometricType_Curve;
                        geomProp.HasElevation = true;
                        geomProp.HasMeasure = true;
                    }
                    fc.GeometryProperty = geomProp;
                    propertyDefs.Add(geomProp);

                    // Create feature id property.
                    OSGeo.FDO.Schema.DataPropertyDefinition dataProp = new OSGeo.FDO.Schema.DataPropertyDefinition("Id", "integer");
                    dataProp.DataType = DataType.DataType_Int32;
                    propertyDefs.Add(dataProp);
                    // Id is the class identity property. The attribute loop starts from an empty
                    // name list, so it does not reserve "Id".
                    fc.IdentityProperties.Add(dataProp);

                    // Holds the shortened names already given in this class, so ShortenPropName
                    // can make each new one unique.
                    List<string> propNamesUsedPerClass = new List<string>();
                    // Create attributes from the attributes to export.
                    foreach (var propTypeInfo in exportInfo.PropertyFieldsDictionary)
                    {
                        // Only the first entry of each dictionary value sets the field name,
                        // description and type.
                        string propNameLimited = ShortenPropName(propTypeInfo.Value[0].PropertyName, propNamesUsedPerClass);
                        propNamesUsedPerClass.Add(propNameLimited);
                        OSGeo.FDO.Schema.DataPropertyDefinition newDataProp = 
                            new OSGeo.FDO.Schema.DataPropertyDefinition(propNameLimited, propTypeInfo.Value[0].DisplayPropertyName);
                        // Float types map to Decimal 18 wide with 8 decimals, which matches the
                        // Math.Round(..., 8) in the insert loop. Integer types map to Int64 20
                        // wide. Bool and DateTime keep their own types. Any other type becomes a
                        // 254-character string.
                        if ((propTypeInfo.Value[0].ObjectType == typeof(double)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(decimal)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(float)))
                        {
                            newDataProp.DataType = DataType.DataType_Decimal;
                            newDataProp.Length = 18;
                            newDataProp.Precision = 8;
                        }
                        else if ((propTypeInfo.Value[0].ObjectType == typeof(Int32)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(Int64)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(short)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(int)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(uint)) ||
                            (propTypeInfo.Value[0].ObjectType == typeof(long)))
                        {
                            newDataProp.DataType = DataType.DataType_Int64;
                            newDataProp.Length = 20;
                            newDataProp.Precision = 0;
                        }
                        else if ((propTypeInfo.Value[0].ObjectType == typeof(bool)))
                        {
                            newDataProp.DataType = DataType.DataType_Boolean;
                            newDataProp.Length = 1;
                        }
                        else if ((propTypeInfo.Value[0].ObjectType == typeof(DateTime)))
                        {
                            newDataProp.DataType = DataType.DataType_DateTime;
                            newDataProp.Length = 50;
                        }
                        else
                        {
                            newDataProp.DataType = DataType.DataType_String;
                            newDataProp.Length = 254;
                        }
                        propertyDefs.Add(newDataProp);
                    }
                    // The class is added only after all its properties, so the schema applied
                    // below holds the full definition.
                    classDefs.Add(fc);

                    // Apply the schema and create the feature class.
                    // For SHP provider: this command simply creates the .shp, .shx and .dbf type of files.
                    schemaCmd.FeatureSchema = schema;
                    schemaCmd.Execute();

                    connection.Close();
                    connection.Open(); //have to reopen here before working with the data for it to pick up the correct schema
                    //create feature.
                    IInsert insertCmd = (IInsert)connection.CreateCommand(CommandType.Insert);
                    // Uses the same name the FeatureClass was given. That name is the shapefile's
                    // base name.
                    insertCmd.SetFeatureClassName(shpFileName);

                    // Create additional values for attributes.
                    metageo.FgfGeometryFactory gff = new metageo.FgfGeometryFactory();
                    int idCount = 0;
                    foreach (SHPIExportObject shpObject in exportInfo.ExportObjs)
                    {
                        idCount++;
                        // The one insert command is reused for every object. Without clearing, the
                        // previous object's values would be sent again.
                        insertCmd.PropertyValues.Clear();
                        if (isPoint)
                        {
                            //shape point.
                            metageo.DirectPositionImpl firstPos = new metageo.DirectPositionImpl(shpObject.xCoordinates[0], shpObject.yCoordinates[0], shpObject.zCoordinates[0]);
                            metageo.IPoint geomPoint = gff.CreatePoint(firstPos);
                            insertCmd.PropertyValues.Add(new PropertyValue("Geometry", new GeometryValue(gff.GetFgf(geomPoint))));
                        }
                        else
                        {
                            // The vertex count comes from the x array alone, so the y and z arrays
                            // must be at least as long.
                            int pointCount = shpObject.xCoordinates.Count();
                            //shape polyline.
                            metageo.LineStringCollection lineStringCollection = new metageo.LineStringCollection();
                            int idx = 0;
                            metageo.DirectPositionCollection pointCol = new metageo.DirectPositionCollection();
                            idx = 0;
                            while (idx < pointCount)
                            {
                                metageo.DirectPositionImpl newPoint = new metageo.DirectPositionImpl(shpObject.xCoordinates[idx], shpObject.yCoordinates[idx], shpObject.zCoordinates[idx]);
                                pointCol.Add(newPoint);
                                idx++;
                            }
                            metageo.ILineString linestring = gff.CreateLineString(pointCol);
                            insertCmd.PropertyValues.Add(new PropertyValue("Geometry", new GeometryValue(gff.GetFgf(linestring))));
                        }
                        // lastPropName skips a run of equal names, writing only the first of the
                        // run. For A, A, B, only one A and B are written. A repeat that is not
                        // adjacent, such as A, B, A, passes again, and ShortenPropName renames it
                        // "A1".
                        string lastPropName = "";
                        List<string> usedPropNames = new List<string>();
                        ParameterValueCollection pvalues = new ParameterValueCollection();
                        for (int i = 0; i < shpObject.AttributesToExport.Count; i++)
                        {
                            string currentPropName = shpObject.AttributesToExport[i].AttributeName;
                            if (currentPropName != lastPropName)
                            {
                                // The name is recorded even when the value below is null. This
                                // keeps later shortened names in step with the schema pass.
                                string currentPropNameFixed = ShortenPropName(currentPropName, usedPropNames);
                                usedPropNames.Add(currentPropNameFixed);
                                var objVal = shpObject.AttributesToExport[i].AttributeValue;
                                // A null value adds no property value for that field.
                                if (objVal != null)
                                {
                                    // The switch uses the declared PropType, not the runtime type
                                    // of objVal. The casts inside therefore need objVal boxed as
                                    // exactly that type.
                                    switch (shpObject.AttributesToExport[i].PropType.FullName)
                                    {
                                        case "System.Double":
                                            {
                                                // NaN is treated like null, and no value is added.
                                                if (double.IsNaN((double)objVal))
                                                {
                                                    break;
                                                }
                                                // These names are compared after shortening:
                                                // "LabelRotation" arrives as "LabelRotat" and
                                                // "MarkerRotation" as "MarkerRota". Their values are
                                                // converted from radians to degrees, so π/2 is
                                                // written as 90 and 0.5 as 28.64788976.
                                                if (currentPropNameFixed == "LabelRotat" || currentPropNameFixed == "Latitude" || currentPropNameFixed == "Longitude" || currentPropNameFixed == "MarkerRota")
                                                {
                                                    double tempVal = ((double)objVal) * 180.0 / Math.PI;
                                                    insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new DecimalValue(Math.Round(tempVal, 8))));
                                                }
                                                else
                                                {
                                                    insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new DecimalValue(Math.Round((double)objVal, 8))));
                                                }
                                                break;
                                            }
                                        case "System.DateTime":
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new DataValue((DateTime)objVal)));
                                            break;
                                        case "System.Single":
                                        case "System.Decimal":
                                            // Single and Decimal go through double and are rounded
                                            // to the 8 decimals the schema declares.
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new DecimalValue(Math.Round(Convert.ToDouble(objVal), 8))));
                                            break;
                                        case "System.Int16":
                                        case "System.UInt32":
                                        case "System.Int32":
                                        case "System.Int64":
                                            // Int16, Int32, UInt32 and Int64 all fit the Int64 fields
                                            // declared above.
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new Int64Value(Convert.ToInt64(objVal))));
                                            break;
                                        case "System.String":
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new StringValue(objVal.ToString())));
                                            break;
                                        case "System.Boolean":
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new BooleanValue((bool)objVal)));
                                            break;
                                        default:
                                            // Any unlisted type is written as its ToString() text.
                                            // This matches the 254-character string field that the
                                            // schema pass gives types it does not list.
                                            insertCmd.PropertyValues.Add(new PropertyValue(currentPropNameFixed, new StringValue(objVal.ToString())));
                                            break;
                                    }
                                    
                                }
                                lastPropName = currentPropName;
                            }
                        }
                        // Execute the command.
                        insertCmd.Execute();
                    }

                    // Closed explicitly before the using disposes it. An exception thrown earlier
                    // skips this line and leaves closing to Dispose.
                    connection.Close();
                }
                // Reached only after every export object has been inserted.
                return true;
            }
            catch (OSGeo.FDO.Common.Exception e)
            {
                // Only FDO exceptions are caught and turned into false. Others, such as an
                // IOException from deleting a file, reach the caller.
                C3DRUtilities.WriteErrorMessage("CreateSHP", e.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes the string from GetMapSRS unchanged as "&lt;name&gt;.prj" and replaces any
        /// existing file. An empty SRS writes nothing. Any exception is logged and not rethrown.
        /// </summary>
        public static void CreatePRJ(SHPExportInformation exportInfo)
        {
            if (exportInfo == null)
            {
                return;
            }
            try
            {
                string prjStr = AcMapMap.GetCurrentMap().GetMapSRS();
                if (!string.IsNullOrEmpty(prjStr))
                {
                    string shpFileName = Path.GetFileNameWithoutExtension(exportInfo.ExportPathAndFile);
                    // A path without a folder means the active drawing's folder, as for the .shp.
                    string shpDir = Path.GetDirectoryName(exportInfo.ExportPathAndFile);
                    if (string.IsNullOrEmpty(shpDir))
                    {
                        shpDir = new FileInfo(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name).DirectoryName;
                    }
                    File.WriteAllText(shpDir + @"\" + shpFileName + ".prj", prjStr);
                }
            }
            catch (Exception e)
            {
                C3DRUtilities.WriteErrorMessage("CreatePRJ", e.Message);
            }
            
        }
        /// <summary>
        /// Returns a name of at most ten characters that is not in propNamesUsed; the caller must
        /// add it to the list. Dots become underscores. Names shorter than ten that are unused pass
        /// as they are. Otherwise "Reference" becomes "Ref" and "Elevation" becomes "Elev" and the
        /// name is tested again. After that it is cut to ten characters, and a counter replaces the
        /// tail until the name is unused. An unused name of exactly ten characters is returned
        /// unchanged.
        /// </summary>
        private static string ShortenPropName(string propName, List<string> propNamesUsed)
        {
            propName = propName.Replace(".", "_");

            if (propName == "FeatId")
            {
                // "FeatId" always becomes "FeatId1" before any other check.
                propName += 1.ToString();
            }
            if (propName.Length < 10 && !propNamesUsed.Contains(propName) )
            {
                return propName;
            }
            propName = propName.Replace("Reference", "Ref").Replace("Elevation", "Elev");
            if (propName.Length < 10 && !propNamesUsed.Contains(propName))
            {
                return propName;
            }
            // "StationReference" first becomes "StationRef", which is ten characters, so no cut is
            // needed.
            if (propName.Length > 10)
            {
                propName = propName.Remove(10);
            }
            // i grows by one per attempt, and each attempt edits the previous result. With
            // "ParcelName" already used, the tail becomes "ParcelNam1", then "ParcelNam2". At i =
            // 10 it becomes "ParcelNa10".
            int i = 1;
            while(propNamesUsed.Contains(propName))
            {
                if (propName.Length == 10) //just enough chars.
                {
                    propName = propName.Remove(10 - i.ToString().Length) + i.ToString();
                }
                else if (propName.Length + i.ToString().Length < 10)
                {
                    propName += i.ToString();
                }
                else
                {
                    propName = propName.Remove(propName.Length - i.ToString().Length) + i.ToString();
                }
                i++;
            }
            return propName;
        }
    }
    /// <summary>
    /// Carries one drawing entity's export data: its attributes and its vertices as three arrays
    /// read by the same index. Only AttributesToExport is created by the constructor. The
    /// coordinate arrays stay null until set, and CreateSHP needs them set.
    /// </summary>
    public class SHPIExportObject
    {
        #region Properties
        public List<SHPAttribute> AttributesToExport { get; set; }
        public Entity ExportEntity { get; set; }
        /// <summary>
        /// In a curve export the length of xCoordinates sets the vertex count. yCoordinates and
        /// zCoordinates are read at the same indexes.
        /// </summary>
        public double[] xCoordinates { get; set; }
        public double[] yCoordinates { get; set; }
        public double[] zCoordinates { get; set; }
        #endregion //Properties

        public SHPIExportObject ()
        {
            AttributesToExport = new List<SHPAttribute>();
        }
    }
}
