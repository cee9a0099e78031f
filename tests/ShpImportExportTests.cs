/*
 * Writes small shapefiles with NetTopologySuite and imports them through ProcessSHPFile inside a
 * committed transaction. It then checks what appears in model space, in property sets and point
 * groups, and in the static Logger. Settings builds the command's settings without the window and
 * clears the log, so each test's log asserts cover only its own imports. The import tests cover
 * rule priority, file-name patterns, attribute queries, logical and spatial filters, alignment
 * bands, property-set definitions from a file, and decimal columns. The last test gathers points
 * and lines into SHPExportInformation and checks their coordinates and ticked fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using AeccSHPImportExportApp;
using AeccSHPImportExportApp.Connections;
using AeccSHPImportExportApp.Export;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 001: shapefiles made here imported through ProcessSHPFile as the import command runs it
    /// (inside its transaction), and drawing objects gathered for export.
    /// </summary>
    public class ShpImportExportTests
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        private static ImportFileInfo WriteShapefile(string name, params (Geometry geometry, object[] attributes)[] features)
        {
            // Each call gets its own GUID-named folder, so tests that write a file with the same
            // name don't share it.
            string folder = Path.Combine(Path.GetTempPath(), "shp-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            Shapefile.WriteAllFeatures(features.Select(f =>
            {
                var table = new AttributesTable();
                // Attributes are given as alternating name and value pairs, so the loop steps by
                // two.
                for (int i = 0; i < f.attributes.Length; i += 2) table.Add((string)f.attributes[i], f.attributes[i + 1]);
                return (IFeature)new NetTopologySuite.Features.Feature(f.geometry, table);
            }), path);
            return new ImportFileInfo(path);
        }

        /// <summary>The command's settings as the import window leaves them, without the window.</summary>
        private static AllSettings Settings(PointSettings points, FeatureLineSettings lines)
        {
            // GetUninitializedObject creates AllSettings without running a constructor, so the
            // fields the import reads are set here by hand.
            var settings = (AllSettings)FormatterServices.GetUninitializedObject(typeof(AllSettings));
            settings.CogoPtSettings = points ?? new PointSettings();
            settings.FeatureLineSettings = lines ?? new FeatureLineSettings();
            // Features no rule claims take these defaults: the Points layer and Standard styles
            // for points with no point group, and the Lines layer and no site for lines.
            settings.CurrentSettingSet = new SettingSet
            {
                PointLayerName = "Points", PointStyleName = "Standard", PointLabelStyleName = "Standard", PointGroupName = AllSettings.NoPointGroup,
                FeatureLineLayerName = "Lines", FeatureLineStyleName = "Standard", FeatureLineSiteName = AllSettings.SitelessName
            };
            // DwgSettings is static, so it is reset for every test.
            AllSettings.DwgSettings = new DrawingSettings();
            settings.GetFeatureLineAndCogoPointNames();
            Logger.ResetLog();
            // This matches the event name given to SHPImportEvent in Import, and the asserts read
            // it back from the shape-file information property set.
            AeccSHPImportExportConnection.CurrentImportEventName = "Survey 1";
            return settings;
        }

        private static SHPFile Import(Database db, ImportFileInfo file, AllSettings settings)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // ProcessSHPFile runs inside this transaction, and committing keeps what it made.
                // It returns null for a file it can't read, as the filter test asserts.
                SHPFile imported = AeccSHPImportExportConnection.ProcessSHPFile(file, settings, new SHPImportEvent(null) { ImportEventName = "Survey 1" });
                tr.Commit();
                return imported;
            }
        }

        private static T[] All<T>(Database db) where T : Entity
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Only model space is searched, and OfType keeps entities of type T.
                var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return modelSpace.Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
            }
        }

        [Fact]
        public void PointsBecomeCogoPointsOrPointsByTheLowestPriorityRuleTheirQueryPasses()
        {
            var doc = Drawing.Open("LayerTableRecord name=Trees", "PointStyle name=Standard", "PointStyle name=Tree", "PointGroup name=Oaks");
            var file = WriteShapefile("trees.shp",
                (Factory.CreatePoint(new CoordinateZ(10, 20, 5)), new object[] { "KIND", "OAK", "NAME", "T1", "HEIGHT", 12.5 }),
                (Factory.CreatePoint(new CoordinateZ(30, 40, 6)), new object[] { "KIND", "ASH", "NAME", "T2", "HEIGHT", 4.0 }),
                (Factory.CreatePoint(new CoordinateZ(50, 60, 7)), new object[] { "KIND", "OAK", "NAME", "T3", "HEIGHT", 9.0 }));
            var points = new PointSettings();
            // Both rules match trees.shp, and where both queries pass, priority 1 beats 2. T1 and
            // T3 are OAK and take Oaks. T2 passes only * and takes Any tree, whose
            // ShouldCreateAcadPoint makes a plain point instead of a COGO point.
            points.CogoPointSettings.Add(new PointSetting { Name = "Any tree", SHPFileNameFormat = "tree*", Query = "*", Priority = 2, LayerName = "Trees", ShouldCreateAcadPoint = true });
            points.CogoPointSettings.Add(new PointSetting
            {
                Name = "Oaks", SHPFileNameFormat = "tree*", Query = "(KIND = 'OAK')", Priority = 1, LayerName = "Trees", StyleName = "Tree", NameFormat = "OAK-{NAME}", PointNumberFormat = "1",
                PropSetInfo = new List<PropertySetInformation> { new PropertySetInformation { PropertySetName = "Survey", AttributeNames = new List<string> { "HEIGHT" } } }
            });
            // The Oaks point group rule collects features whose KIND is OAK.
            points.PointGroupSettings.Add(new PointGroupSetting { PointGroupName = "Oaks", Query = "(KIND = 'OAK')" });

            SHPFile imported = Import(doc.Database, file, Settings(points, null));
            Assert.DoesNotContain(Logger.ErrorLogInformation, e => e.ErrorLocation == "ProcessSHPFile");

            CogoPoint[] made = All<CogoPoint>(doc.Database).OrderBy(p => p.Easting).ToArray();
            // NameFormat fills {NAME} from each feature, giving OAK-T1 and OAK-T3.
            Assert.Equal(new[] { "OAK-T1", "OAK-T3" }, made.Select(p => p.PointName));
            // Number 1 is free for the first oak; the second takes the next free one.
            Assert.Equal(new[] { 1u, 2u }, made.Select(p => p.PointNumber));
            Assert.Equal(new[] { "Trees", "Trees" }, made.Select(p => p.Layer));
            // The elevation is the feature's Z, 7 for T3.
            Assert.Equal(7.0, made[1].Elevation);
            DBPoint ash = Assert.Single(All<DBPoint>(doc.Database));
            Assert.Equal(new Autodesk.AutoCAD.Geometry.Point3d(30, 40, 6), ash.Position);
            Assert.Equal("Trees", ash.Layer);
            using (doc.Database.TransactionManager.StartTransaction())
            {
                // Style names are read inside a transaction; both oaks carry the Tree style of
                // their rule.
                Assert.Equal(new[] { "Tree", "Tree" }, made.Select(p => p.GetStyleName()));
                // The winning rule's property set, else one named after the file with every attribute.
                Assert.Equal("12.5", PropertySetTools.GetProperty(made[0], "Survey", "HEIGHT")?.ToString());
                Assert.Null(PropertySetTools.GetProperty(made[0], "trees", "HEIGHT"));
                Assert.Equal("ASH", PropertySetTools.GetProperty(ash, "trees", "KIND"));
                Assert.Equal("trees.shp", PropertySetTools.GetProperty(ash, PropertySetTools.ShapeFileInformationPropertySetName, PropertySetTools.SHPFileNamePropertyName));
                Assert.Equal("Survey 1", PropertySetTools.GetProperty(ash, PropertySetTools.ShapeFileInformationPropertySetName, PropertySetTools.ImportEventNamePropertyName));
                var oaks = (PointGroup)CivilApplication.ActiveDocument.PointGroups["Oaks"].GetObject(OpenMode.ForRead);
                Assert.Equal(new[] { made[0].PointNumber, made[1].PointNumber }, oaks.GetPointNumbers().OrderBy(n => n));
            }
            // PointCount counts every point feature: 2 COGO points plus the plain point make 3.
            Assert.Equal(3.0, imported.PointCount);
            // In feature-id order, the point log names the rule each feature took.
            Assert.Equal(new[] { "Oaks", "Any tree", "Oaks" }, Logger.PtLogInformation.OrderBy(p => p.SHPFileId).Select(p => p.SettingName));
            // There is one entry per query with the ids it matched: * matched all three, and the
            // OAK query matched 1 and 3.
            Assert.Equal(new[] { "1,2,3", "1,3" }, Logger.QueryInformation.Select(q => string.Join(",", q.SHPIdsFound)));

            // The attributes the settings windows offer, with the values found.
            SHPAttributesFound found = AeccSHPImportExportConnection.GetSHPFileInfo(file.PathAndFileName);
            // FeatId comes first, then the file's columns in the order they were written.
            Assert.Equal(new[] { "FeatId", "KIND", "NAME", "HEIGHT" }, found.SHPAttributes.Select(a => a.AttributeName));
            // Found values are distinct: OAK appears once though two features carry it.
            Assert.Equal(new object[] { "OAK", "ASH" }, found.GetFoundValues("KIND", ""));
        }

        [Fact]
        public void LinesBecomeFeatureLinesOrPolylinesByTheirRule()
        {
            var doc = Drawing.Open("LayerTableRecord name=Roads", "FeatureLineStyle name=Edge");
            var file = WriteShapefile("roads.shp",
                (Factory.CreateLineString(new[] { new CoordinateZ(0, 0, 1), new CoordinateZ(10, 0, 2), new CoordinateZ(10, 10, 3) }), new object[] { "TYPE", "EDGE", "ID", 7 }),
                (Factory.CreateLineString(new[] { new CoordinateZ(0, 5, 1), new CoordinateZ(8, 5, 1) }), new object[] { "TYPE", "KERB", "ID", 8 }),
                (Factory.CreateLineString(new[] { new CoordinateZ(20, 0, 0), new CoordinateZ(23, 4, 10) }), new object[] { "TYPE", "WALL", "ID", 9 }));
            var lines = new FeatureLineSettings();
            // The three rules split by TYPE: EDGE makes a feature line in Site A, KERB a 2D
            // polyline, and WALL a 3D polyline.
            lines.FeatLineSettings.Add(new FeatureLineSetting { Name = "Edges", SHPFileNameFormat = "road*", Query = "(TYPE = 'EDGE')", SiteName = "Site A", StyleName = "Edge", LayerName = "Roads", NameFormat = "E-{ID}" });
            lines.FeatLineSettings.Add(new FeatureLineSetting { Name = "Kerbs", SHPFileNameFormat = "road*", Query = "(TYPE = 'KERB')", LayerName = "Kerbs", IsPolyline = true });
            lines.FeatLineSettings.Add(new FeatureLineSetting { Name = "Walls", SHPFileNameFormat = "road*", Query = "(TYPE = 'WALL')", LayerName = "Walls", IsPolyline = true, Is3dPolyline = true });

            SHPFile imported = Import(doc.Database, file, Settings(null, lines));
            Assert.DoesNotContain(Logger.ErrorLogInformation, e => e.ErrorLocation == "ProcessSHPFile");

            FeatureLine line = Assert.Single(All<FeatureLine>(doc.Database));
            Assert.Equal("E-7", line.Name);
            Assert.Equal("Roads", line.Layer);
            Assert.Equal("Edge", line.StyleName);
            using (doc.Database.TransactionManager.StartTransaction())
            {
                Assert.Equal("Site A", ((Site)line.SiteId.GetObject(OpenMode.ForRead)).Name);
            }
            // The feature line keeps each vertex's Z: 1, 2, 3.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, line.GetPoints(Autodesk.Civil.FeatureLinePointType.AllPoints).Cast<Autodesk.AutoCAD.Geometry.Point3d>().Select(p => p.Z));
            Polyline kerb = Assert.Single(All<Polyline>(doc.Database));
            Assert.Equal("Kerbs", kerb.Layer);
            // The kerb runs from 0,5 to 8,5, a length of 8.
            Assert.Equal(8.0, kerb.Length, 6);
            // The 3D polyline the feature line was made from is erased; the wall's stays, and its row has its 2D length.
            Polyline3d wall = Assert.Single(All<Polyline3d>(doc.Database));
            // Length2D ignores Z: 20,0 to 23,4 is sqrt(9+16) = 5, whereas with the rise of 10 the
            // 3D length would be sqrt(125) ≈ 11.18.
            Assert.Equal(5.0.FormatDistance(), imported.SHPFeatureLines.SHPFeatureLinesCollection.Single(r => r.ObjId == wall.ObjectId).Length2D);
            // All three lines are counted, whatever kind of object each became.
            Assert.Equal(3.0, imported.FeatureLineCount);
            using (doc.Database.TransactionManager.StartTransaction())
            {
                // The kerb's rule names no property set, so its ID of 8 sits in the set named
                // roads.
                Assert.Equal("8", PropertySetTools.GetProperty(kerb, "roads", "ID")?.ToString());
            }
        }

        [Fact]
        public void FileAndSpatialFiltersPickFeaturesAndUnmatchedOnesTakeTheSettingSetDefaults()
        {
            var doc = Drawing.Open("PointStyle name=Standard", "LabelStyle name=Standard");
            var file = WriteShapefile("poles.shp",
                (Factory.CreatePoint(new CoordinateZ(1, 1, 0)), new object[] { "HEIGHT", 3.0 }),
                (Factory.CreatePoint(new CoordinateZ(2, 2, 0)), new object[] { "HEIGHT", 8.0 }),
                (Factory.CreatePoint(new CoordinateZ(3, 3, 0)), new object[] { "HEIGHT", 12.0 }));
            var points = new PointSettings();
            // Trees applies only to tree* files and is skipped for poles.shp. Tall applies to the
            // file, but no feature passes HEIGHT > 100.
            points.CogoPointSettings.Add(new PointSetting { Name = "Trees", SHPFileNameFormat = "tree*", Query = "*", LayerName = "Trees" });
            points.CogoPointSettings.Add(new PointSetting { Name = "Tall", SHPFileNameFormat = "pole*", Query = "(HEIGHT > 100)", LayerName = "Tall" });
            AllSettings settings = Settings(points, null);
            settings.CurrentSettingSet.UseLogicalQuery = true;
            // The logical query keeps the features with HEIGHT 8 and 12.
            settings.CurrentSettingSet.LogicalQueryHldr.LogicalQueries.Add(new AeccSHPImportExportApp.UI.LogicalQuery { SHPFileName = "poles.shp", QuerySHP = " ( HEIGHT >= 8 )" });
            settings.GeoFilter = GeoFilterType.Display;
            // The display filter is the square from 0,0 to 2.5,2.5, which holds 1,1 and 2,2.
            // Combined with the logical query, only 2,2 (HEIGHT 8) remains, so one point is made.
            settings.BufferPointsList = "0 0, 2.5 0, 2.5 2.5, 0 2.5, 0 0";

            Assert.Equal(1.0, Import(doc.Database, file, settings).PointCount);

            CogoPoint made = Assert.Single(All<CogoPoint>(doc.Database));
            Assert.Equal(2.0, made.Easting);
            // No rule claimed the point, so it takes the setting set's Points layer and the
            // Default setting name.
            Assert.Equal("Points", made.Layer);
            Assert.All(Logger.PtLogInformation, p => Assert.Equal("Default", p.SettingName));
            // The single query entry is Tall's, and it found no feature.
            Assert.Empty(Assert.Single(Logger.QueryInformation).SHPIdsFound);

            // A file that can't be read gives no palette file and an error in the log.
            Assert.Null(Import(doc.Database, new ImportFileInfo(Path.Combine(Path.GetTempPath(), "missing.shp")), settings));
            // Single also checks that the failed read logged exactly one ProcessSHPFile error.
            Assert.Single(Logger.ErrorLogInformation, e => e.ErrorLocation == "ProcessSHPFile");
        }

        /// <summary>Objects along an alignment: the band between the two stations, the buffer to each side.</summary>
        [Fact]
        public void OnlyObjectsInTheBandAlongTheAlignmentAreImported()
        {
            var doc = Drawing.Open("Alignment name=Centre vertices=0,0;100,0;100,100", "PointStyle name=Standard", "LabelStyle name=Standard");
            var file = WriteShapefile("poles.shp",
                (Factory.CreatePoint(new CoordinateZ(30, 4, 0)), new object[] { "ID", 1 }),
                (Factory.CreatePoint(new CoordinateZ(97, 10, 0)), new object[] { "ID", 2 }),
                (Factory.CreatePoint(new CoordinateZ(103, 60, 0)), new object[] { "ID", 3 }),
                (Factory.CreatePoint(new CoordinateZ(50, 40, 0)), new object[] { "ID", 4 }));
            AllSettings settings = Settings(null, null);
            settings.GeoFilter = GeoFilterType.Buffer;
            settings.AlignmentName = "Centre";
            settings.StartStation = 20;
            settings.EndStation = 120;
            // The band covers stations 20 to 120 along Centre, 5 to each side. 30,4 is at station
            // 30, offset 4, so it is in. 97,10 is nearest the second leg at 100,10, station 110,
            // offset 3, so it is in. 103,60 is at station 160, past 120, so it is out. 50,40 is 40
            // from the first leg, so it is out.
            settings.AlignmentBuffer = 5;

            Import(doc.Database, file, settings);

            Assert.Equal(new[] { 30.0, 97.0 }, All<CogoPoint>(doc.Database).Select(p => p.Easting).OrderBy(e => e));
        }

        /// <summary>The setting set's property-sets file gives the drawing the definitions it lacks before the objects are made.</summary>
        [Fact]
        public void RulesPropertySetsTakeTheirDefinitionsFromThePropertySetsFile()
        {
            // The source drawing defines Survey with CODE as Integer; the drawing opened below has
            // no such definition.
            var source = Drawing.Open("PropertySetDefinition name=Survey appliesToAll=True def=CODE:Integer");
            string xml = Path.Combine(Path.GetTempPath(), "propsets-" + System.Guid.NewGuid().ToString("N") + ".xml");
            using (source.Database.TransactionManager.StartTransaction())
            using (var writer = new StreamWriter(xml))
            {
                // The drawing's property-set information is serialized to XML and used as the
                // property-sets settings file.
                new XmlSerializer(typeof(PropertySetDWGInfo)).Serialize(writer, source.Database.GetPropertySetInformation("PropSetExport"));
            }
            var doc = Drawing.Open("PointStyle name=Standard", "LabelStyle name=Standard");
            var file = WriteShapefile("codes.shp", (Factory.CreatePoint(new CoordinateZ(1, 1, 0)), new object[] { "CODE", "7" }));
            var points = new PointSettings();
            points.CogoPointSettings.Add(new PointSetting
            {
                Name = "Codes", SHPFileNameFormat = "code*", Query = "*",
                PropSetInfo = new List<PropertySetInformation> { new PropertySetInformation { PropertySetName = "Survey", AttributeNames = new List<string> { "CODE" } } }
            });
            AllSettings settings = Settings(points, null);
            settings.CurrentSettingSet.PropertySetsSettingsFileName = xml;
            // The file name is put in the current setting set first, because
            // LoadPropertySetsSettingsFromFile reads it from there.
            settings.LoadPropertySetsSettingsFromFile();

            Import(doc.Database, file, settings);

            using (doc.Database.TransactionManager.StartTransaction())
            {
                SHPAttribute code = PropertySetTools.GetProperties(Assert.Single(All<CogoPoint>(doc.Database)))["Survey"].Single(a => a.AttributeName == "CODE");
                // The text "7" from the shapefile is stored under the Integer type that the file's
                // definition gives CODE.
                Assert.Equal(Autodesk.Aec.PropertyData.DataType.Integer, code.PropDataType);
                Assert.Equal("7", code.AttributeValue);
            }
        }

        /// <summary>A numeric column with decimals (Decimal to the geodata API) is read as numbers.</summary>
        [Fact]
        public void DecimalColumnsAreImportedWithTheirValues()
        {
            var doc = Drawing.Open("PointStyle name=Standard", "LabelStyle name=Standard");
            var file = WriteShapefile("levels.shp",
                (Factory.CreatePoint(new CoordinateZ(1, 1, 0)), new object[] { "LEVEL", 1.25 }),
                (Factory.CreatePoint(new CoordinateZ(2, 2, 0)), new object[] { "LEVEL", 7.5 }));
            var points = new PointSettings();
            // LEVEL > 5 matches only 7.5, so the 1.25 point falls back to the default layer.
            points.CogoPointSettings.Add(new PointSetting { Name = "High", SHPFileNameFormat = "level*", Query = "(LEVEL > 5)", LayerName = "High" });

            // The ?. turns a null import into a failed equality instead of an exception.
            Assert.Equal(2.0, Import(doc.Database, file, Settings(points, null))?.PointCount);

            CogoPoint[] made = All<CogoPoint>(doc.Database).OrderBy(p => p.Easting).ToArray();
            Assert.Equal(new[] { "Points", "High" }, made.Select(p => p.Layer));
            using (doc.Database.TransactionManager.StartTransaction())
            {
                // The value is stored as the number 7.5, not as text.
                Assert.Equal(7.5, PropertySetTools.GetProperty(made[1], "levels", "LEVEL"));
            }
            Assert.Equal(new object[] { 1.25, 7.5 }, AeccSHPImportExportConnection.GetSHPFileInfo(file.PathAndFileName).GetFoundValues("LEVEL", ""));
        }

        /// <summary>
        /// Export gathers the selected objects with the fields ticked in the export window. (Writing them,
        /// SHPExport.CreateSHP, names a WPF message box in its body and can't run under Mono.)
        /// </summary>
        [Fact]
        public void CogoPointsAndFeatureLinesAreGatheredForExportWithTheirTickedFields()
        {
            var doc = Drawing.Open("CogoPoint 100 number=7 name=P7 location=1,2,3 raw=TREE", "CogoPoint 101 number=8 name=P8 location=4,5,6 raw=POLE",
                "PropertySetDefinition 300 name=Survey appliesToAll=False filter=AeccDbCogoPoint def=Crew:Text", "PropertySet object=100 definition=300 v.Crew=North",
                "FeatureLine 200 name=Edge vertices=0,0,1;10,0,2;10,10,3", "Polyline 201 vertices=0,20,0;10,20,0;10,30,0 closed=True",
                "Polyline3d 202 vertices=0,40,1;10,40,2;10,50,3 closed=True");
            SHPExportInformation Gather(bool isPoint, int[] handles, params string[] ticked)
            {
                // Handles in the spec are hex and are written here as 0x100 and so on.
                // Property-set fields are collected first, then ticked by name, and only after
                // that are the objects processed.
                var info = new SHPExportInformation(isPoint) { ObjIdsToExport = handles.Select(h => doc.Database.GetObjectId(false, new Handle(h), 0)).ToList() };
                info.CollectPropertySetInformation();
                // A field is ticked when its name is in the list, and every other field is
                // cleared.
                foreach (var field in info.AttributeDataInformation.PropSetInfo.SelectMany(s => s.PropSetNames)) field.IsChecked = ticked.Contains(field.AttName);
                info.ProcessObjIdsToExportObjs();
                return info;
            }
            using (doc.Database.TransactionManager.StartTransaction())
            {
                // For points, the name field and the Crew property are ticked.
                var points = Gather(true, new[] { 0x100, 0x101 }, Resources.Point_Name, "Crew");
                // A second export from the same window gathers the same fields once.
                points.ProcessObjIdsToExportObjs();
                // The second object is point 8, with coordinates 4,5,6.
                Assert.Equal(new[] { 4.0, 5.0, 6.0 }, new[] { points.ExportObjs[1].xCoordinates[0], points.ExportObjs[1].yCoordinates[0], points.ExportObjs[1].zCoordinates[0] });
                // The crew is written only for the point that carries the property set.
                Assert.Equal(new[] { "P7", "North" }, points.ExportObjs[0].AttributesToExport.Select(a => a.AttributeValue));
                Assert.Equal(new[] { "P8" }, points.ExportObjs[1].AttributesToExport.Select(a => a.AttributeValue));

                // For lines, only the feature line name field is ticked, which gives the edge its
                // single Edge value.
                var lines = Gather(false, new[] { 0x200, 0x201, 0x202 }, Resources.Feature_Line_Name);
                SHPIExportObject edge = lines.ExportObjs[0];
                Assert.Equal(new[] { 0.0, 10.0, 10.0 }, edge.xCoordinates);
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, edge.zCoordinates);
                Assert.Equal("Edge", Assert.Single(edge.AttributesToExport).AttributeValue);
                // A closed polyline or 3D polyline ends back at its first vertex.
                Assert.Equal(new[] { 0.0, 10.0, 10.0, 0.0 }, lines.ExportObjs[1].xCoordinates);
                Assert.Equal(new[] { 1.0, 2.0, 3.0, 1.0 }, lines.ExportObjs[2].zCoordinates);
            }
        }
    }
}
