/*
 * Builds drawings from text lines and then drives the data manager's code below its palette. It
 * covers reading imported points and feature lines with their import event and shapefile, renaming
 * an event, and finding and erasing earlier imports of a shapefile. It also covers resolving file
 * links held in property-set values against the drawing's folder and the shapefile's folder, and
 * storing, deleting and running saved queries. Each test opens its own drawing, which becomes the
 * active document that the code under test reads through CivilApplication and Application. The
 * tests therefore depend on the assembly-wide setting that runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Xml.Serialization;
using AeccSHPImportExportApp;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.PropertySetToolTip;
using AeccSHPImportExportApp.Query;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    /// <summary>
    /// Part 001, the data manager palette and property-set links. Under Mono SHPDwgInfo cannot load
    /// (its Visibility fields) and QueryItemDwg cannot be made (its constructor reaches SHPDwgInfo),
    /// so the tree and the saved query are tested from what runs beneath them.
    /// </summary>
    public class ShpDataManagerTests
    {
        /// <summary>An imported object: its shapefile name in its extension dictionary and its import information.</summary>
        private static string[] Imported(int handle, string type, string fields, string file, string eventName)
        {
            // Uses four consecutive handles starting from the given one: the object, its extension
            // dictionary, a dictionary under the key AeccSHPNOD, and an Xrecord holding the
            // shapefile's path. Callers therefore space imported objects 0x10 apart. The property
            // set refers to definition 50, so every drawing built with these lines must define
            // handle 50 with the ShapeFileInformation fields. Handles are written in hex, so 0x100
            // appears as 100 and its dictionary as 101.
            return new[]
            {
                $"{type} {handle:X} {fields} xdict={handle + 1:X}",
                $"DBDictionary {handle + 1:X} owner={handle:X}",
                $"DBDictionary {handle + 2:X} owner={handle + 1:X} key=AeccSHPNOD",
                $"Xrecord {handle + 3:X} owner={handle + 2:X} key=ImportSHPFileNameKey tv=1:/data/{file}",
                $"PropertySet object={handle:X} definition=50 v.SHPFileName={file} v.SHPFilePath=/data v.ImportEventName=\"{eventName}\" v.SHPFileDate=\"03/04/2024 10:30\" v.ImportDate=\"03/05/2024 08:00\"",
            };
        }

        [Fact]
        public void ImportedObjectsAreReadForTheTreeWithTheirEventAndFile()
        {
            var lines = new List<string>
            {
                "PointStyle 40 name=Basic", "FeatureLineStyle 41 name=Edge",
                "PropertySetDefinition 50 name=ShapeFileInformation appliesToAll=True def=SHPFileName:Text def=SHPFilePath:Text def=ImportEventName:Text def=SHPFileDate:Text def=ImportDate:Text",
                "CogoPoint 300 number=9 location=5,5,1 style=40",
                "Polyline 310 vertices=0,0,0;9,9,0",
            };
            // P1 and the feature line belong to event Survey 1 and the polyline to Survey 2, while
            // point 300 and polyline 310 carry no import information.
            lines.AddRange(Imported(0x100, "CogoPoint", "number=1 name=P1 location=10,20,3 raw=TREE style=40", "pts.shp", "Survey 1"));
            lines.AddRange(Imported(0x110, "Polyline", "vertices=0,0,0;30,40,0", "edges.shp", "Survey 2"));
            lines.AddRange(Imported(0x120, "FeatureLine", "name=FL1 style=41 vertices=0,0,1;10,0,2", "edges.shp", "Survey 1"));
            Drawing.Open(lines.ToArray());

            var importEvent = new SHPImportEvent(new SHPImportEvents(null)) { ImportEventName = "Survey 1" };
            var file = new SHPFile(importEvent);
            file.SHPPoints.Points = CivilApplication.ActiveDocument.GetSHPPoints(file.SHPPoints);
            file.SHPFeatureLines.SHPFeatureLinesCollection = CivilApplication.ActiveDocument.GetSHPFeatureLines(file.SHPFeatureLines);
            importEvent.SSHPFiles.Add(file);

            // Point 300 has no import records and is not among the points read.
            SHPPoint point = Assert.Single(file.SHPPoints.Points);
            // The stored folder /data and the file name are joined with backslashes into
            // \data\pts.shp.
            Assert.Equal(("P1", "Survey 1", "pts.shp", @"\data\pts.shp"), (point.Name, point.ImportEventName, point.SHPFileName, point.SHPPathAndFile));
            // The stored dates are read month first, so 03/05/2024 08:00 is the fifth of March.
            Assert.Equal(new DateTime(2024, 3, 5, 8, 0, 0), point.ImportDate);
            Assert.Equal(new DateTime(2024, 3, 4, 10, 30, 0), point.SHPFileDate);
            // Both the feature line and the imported polyline are listed, each keeping its own
            // event. The polyline has no name, which is why its entry starts with a colon.
            Assert.Equal(new[] { "FL1:Survey 1", ":Survey 2" }, file.SHPFeatureLines.SHPFeatureLinesCollection.Select(f => f.Name + ":" + f.ImportEventName));
            // All three imported objects come back in descending handle order, whatever their
            // event. Neither of the objects without import records appears.
            Assert.Equal(new[] { "120", "110", "100" }, importEvent.GetAllObjectIds().Select(id => id.Handle.ToString()));
        }

        [Fact]
        public void ObjectsMovedToAnotherEventStillCountAsImportedFromTheirShapefile()
        {
            var lines = new List<string>
            {
                "PropertySetDefinition 50 name=ShapeFileInformation appliesToAll=True def=SHPFileName:Text def=SHPFilePath:Text def=ImportEventName:Text def=SHPFileDate:Text def=ImportDate:Text",
                "LayerTableRecord 60 name=Locked locked=True", "PointStyle 40 name=Basic",
            };
            lines.AddRange(Imported(0x100, "CogoPoint", "number=1 location=0,0,0 style=40", "pts.shp", "Survey 1"));
            // Both points are imported into Survey 1 from pts.shp, and the second one sits on a
            // locked layer.
            lines.AddRange(Imported(0x110, "CogoPoint", "number=2 location=5,5,0 style=40 layer=Locked", "pts.shp", "Survey 1"));
            Document doc = Drawing.Open(lines.ToArray());
            var file = new SHPFile(new SHPImportEvent(new SHPImportEvents(null)) { ImportEventName = "Survey 1" });
            file.SHPPoints.Points = CivilApplication.ActiveDocument.GetSHPPoints(file.SHPPoints);
            // The rename writes to property sets, so it runs inside a transaction that must be
            // committed for the new name to stay.
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                file.ProcessImportEventNameChange("Survey 2");
                tr.Commit();
            }

            // Reading again shows every point under Survey 2, including the one on the locked
            // layer.
            Assert.All(CivilApplication.ActiveDocument.GetSHPPoints(file.SHPPoints), p => Assert.Equal("Survey 2", p.ImportEventName));
            // A later import of the same shapefile finds them, and Erase and Import erases those not on a locked layer.
            KeyValuePair<string, List<ObjectId>> existing = Assert.Single(AeccSHPImportExportApplication.GetExistingObjectIdsBySHPFile());
            // The lookup key is the shapefile path as kept in the objects' Xrecords, with forward
            // slashes. Both renamed points are grouped under it.
            Assert.Equal(("/data/pts.shp", 2), (existing.Key, existing.Value.Count));
            AeccSHPImportExportApplication.EraseExistingData(existing.Value);
            using (doc.TransactionManager.StartTransaction())
            {
                // Point 100 is erased, and point 110 survives because its layer is locked.
                Assert.Equal(new[] { "110" }, ShpTrimTests.All<CogoPoint>(doc).Select(p => p.Handle.ToString()));
            }
        }

        [Fact]
        public void FileLinksInPropertyValuesAreFoundAroundTheDrawing()
        {
            string root = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));
            // The drawing sits in root/site, and tree.jpg exists both in root/site/photos and in
            // root/photos. This lets the test tell which folder a relative link is resolved from.
            Directory.CreateDirectory(Path.Combine(root, "site", "photos"));
            Directory.CreateDirectory(Path.Combine(root, "docs"));
            Directory.CreateDirectory(Path.Combine(root, "photos"));
            // A file of the same name one folder above the drawing's is not the one linked.
            File.WriteAllText(Path.Combine(root, "photos", "tree.jpg"), "");
            File.WriteAllText(Path.Combine(root, "site", "photos", "tree.jpg"), "");
            File.WriteAllText(Path.Combine(root, "docs", "report.pdf"), "");
            // Beside a shapefile whose path is stored relative to the drawing, outside the drawing's parent folder.
            Directory.CreateDirectory(root + "-shp");
            File.WriteAllText(Path.Combine(root + "-shp", "plan.pdf"), "");
            string drawing = Path.Combine(root, "site", "site.txt");
            File.WriteAllLines(drawing, new[]
            {
                "PropertySetDefinition 50 name=ShapeFileInformation appliesToAll=True def=SHPFilePath:Text",
                "PropertySetDefinition 51 name=Links appliesToAll=True def=Photo:Text def=Docs:Text def=Crew:Text",
                "CogoPoint 100 number=1 location=0,0,0",
                "PropertySet object=100 definition=50 v.SHPFilePath=" + Path.Combine(root, "shp", "pts.shp"),
                "PropertySet object=100 definition=51 v.Photo=./photos/tree.jpg v.Docs=\"../docs/report.pdf, missing.pdf\" v.Crew=A",
                "CogoPoint 101 number=2 location=1,1,0", "PropertySet object=101 definition=51 v.Photo=lost.jpg",
                "CogoPoint 102 number=3 location=2,2,0", "PropertySet object=102 definition=50 v.SHPFilePath=../../" + Path.GetFileName(root) + "-shp",
                "PropertySet object=102 definition=51 v.Docs=./plan.pdf",
            });
            // Object 100 links ./photos/tree.jpg, two documents in one comma-separated value, and
            // a Crew value of A. Object 101 links only lost.jpg. Object 102's shapefile path is
            // relative to the drawing: ../../ from root/site reaches the temp folder, and from
            // there root-shp.
            Document document = Application.DocumentManager.Open(drawing);

            // Reads every property value of one object, found by handle, inside a short
            // transaction that is disposed without a commit because nothing is changed.
            Dictionary<string, List<AeccSHPImportExportApp.Settings.SHPAttribute>> Values(long handle)
            {
                using (Transaction tr = document.Database.TransactionManager.StartTransaction())
                {
                    return PropertySetTools.GetProperties(tr.GetObject(document.Database.GetObjectId(false, new Handle(handle), 0), OpenMode.ForRead));
                }
            }
            var links = new FileLinks(Values(0x100), "");

            // The comma-separated Docs value gives two links, trimmed of the space, in the order
            // written. The Crew value A gives no link.
            Assert.Equal(new[] { "./photos/tree.jpg", "../docs/report.pdf", "missing.pdf" }, links.FileLinksFound.Select(l => l.SavedFileAndPath));
            // ./ resolves from the drawing's own folder root/site, so the tree.jpg in root/photos
            // is not chosen.
            Assert.Equal(Path.Combine(root, "site", "photos", "tree.jpg"), links.FileLinksFound[0].URL);
            // ../docs/report.pdf climbs one level from root/site to reach root/docs.
            Assert.Equal(Path.Combine(root, "docs", "report.pdf"), links.FileLinksFound[1].URL);
            // missing.pdf exists in none of the folders searched, so it stays in the list but is
            // marked invalid.
            Assert.Equal(new[] { true, true, false }, links.FileLinksFound.Select(l => l.IsValid));
            // An object with no shapefile path: a link found nowhere is listed as missing.
            Assert.False(Assert.Single(new FileLinks(Values(0x101), "").FileLinksFound).IsValid);
            // plan.pdf is not beside the drawing. It is found in root-shp, the folder named by
            // object 102's relative shapefile path.
            Assert.Equal(Path.Combine(root + "-shp", "plan.pdf"), Assert.Single(new FileLinks(Values(0x102), "").FileLinksFound).URL);
        }

        [Fact]
        public void DeletedQueryIsGoneFromTheDrawing()
        {
            Drawing.Open("PointStyle 40 name=Basic");
            var queries = new QueryDwgInfos(null) { QueryDwgInfs = new ObservableCollection<QueryDwgInfo>() };
            queries.QueryDwgInfs.Add(new QueryDwgInfo(queries) { QueryName = "Trees" });
            queries.QueryDwgInfs.Add(new QueryDwgInfo(queries) { QueryName = "Poles" });
            QueryDwgInfo.WriteQueriesToDwg(queries.QueryDwgInfs);

            // The check reads the queries back from the drawing, not from the list, so deleting
            // through the query must also remove it from what the drawing stores.
            queries.QueryDwgInfs[0].OnDeleteQuery();

            Assert.Equal(new[] { "Poles" }, QueryDwgInfo.ReadQueriesFromDwg(queries).Select(q => q.QueryName));
        }

        [Fact]
        public void SavedQueryPropertySelectsCogoPointsByTheirValues()
        {
            Drawing.Open("PointStyle 40 name=Basic",
                "CogoPoint 100 number=1 name=P1 location=1,1,0 raw=TREE style=40",
                "CogoPoint 101 number=2 name=P2 location=2,2,0 raw=POLE style=40",
                "CogoPoint 102 number=3 name=P3 location=3,3,0 raw=TREE style=40");

            // The property as a saved drawing query holds it, written and read back.
            QueryObjectProperty offered = new QueryDwgObjects().PointProperties.Single(p => p.PropertyName == "RawDescription");
            // Round-trips the offered property through XmlSerializer, as a saved drawing query
            // stores it. The check that follows shows its value type still comes back as string.
            var serializer = new XmlSerializer(typeof(QueryObjectProperty));
            var xml = new StringWriter();
            serializer.Serialize(xml, offered);
            var saved = (QueryObjectProperty)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(typeof(string), saved.ObjectType);

            // Rows of the points' values, typed from the property and filtered as RunQuery filters them.
            var builder = new QueryObjectBuilder(QueryObjectBuilder.GetQueryFields(new List<QueryObjectProperty> { saved }));
            var rows = builder.GetObjectList();
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // Visits every COGO point of the drawing inside a read transaction. Each row holds
                // the point's id and the value the saved property reads from that point.
                foreach (ObjectId id in Application.DocumentManager.MdiActiveDocument.Editor.GetByTypesNested(CivilObjectType.Point))
                {
                    IDictionary<string, object> row = new ExpandoObject();
                    row[AeccSHPImportExportApp.Creators.CreatorsCogoPoint.PointObjId] = id;
                    row[saved.PropertyName] = ((CogoPoint)tr.GetObject(id, OpenMode.ForRead)).GetPointProperty(saved);
                    rows.Add(QueryObjectBuilder.CreateQueryObject(builder, row));
                }
            }
            // System.Linq.Dynamic.Core parses the text condition against the row type built at run
            // time. The id is then read back by reflection, because the rows have no compile-time
            // type.
            var found = rows.AsQueryable().Where("RawDescription == \"TREE\"").Cast<object>()
                .Select(r => (ObjectId)r.GetType().GetProperty(AeccSHPImportExportApp.Creators.CreatorsCogoPoint.PointObjId).GetValue(r));
            // P2 has the raw description POLE and is filtered out, which leaves points 100 and
            // 102.
            Assert.Equal(new[] { "100", "102" }, found.Select(id => id.Handle.ToString()));
        }
    }
}
