/*
 * Drives PointsStaOffsetData against a drawing with one alignment, four COGO points, a point group
 * and a property set. It checks station and offset rows, the placed table, refresh after commands,
 * report settings and sorting. Most tests open a fresh drawing through OpenDrawing and build
 * command data with NewTableData. They queue picked handles with Drawing.Answer before PickPoints,
 * then read the table back cell by cell. PlaceTable commits the table so later transactions and
 * commands see it. MovePoint edits a point inside a named command, because the dynamic tests check
 * the table after that command has ended.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.Points;
using Xunit;

namespace Tests
{
    /// <summary>Part 003: the point/alignment table, its refresh and report settings.</summary>
    public class PointAlignTableTests
    {
        /// <summary>
        /// These are the keys into a PointData row for the first alignment's station and offset,
        /// built from the same prefix HeaderInformation uses.
        /// </summary>
        private static readonly string Station1 = HeaderInformation.Align1PropPrefix + "Station";
        private static readonly string Offset1 = HeaderInformation.Align1PropPrefix + "Offset";

        static PointAlignTableTests()
        {
            // Runs once for the class, before the first test touches PointsStaOffsetApplication.
            new PointsStaOffsetApplication().Initialize();
        }

        private static Document OpenDrawing()
        {
            return Drawing.Open(
                "Alignment 100 name=Centerline vertices=0,0;100,0;200,100",
                "CogoPoint 200 number=1 location=20,5,10.5 raw=TREE",
                "CogoPoint 201 number=2 location=50,-3,11 raw=POLE",
                "CogoPoint 202 number=3 location=150,60,12 raw=TREE",
                "CogoPoint 203 number=4 location=250,200,9 raw=MH",
                "PointGroup 300 name=Trees descriptions=TREE*",
                "PropertySetDefinition 60 name=Survey appliesToAll=True def=Grade:Real:Slope",
                "PropertySet object=200 definition=60 v.Grade=0.025");
        }

        private static PointsStaOffsetData NewTableData(Transaction tr, Database db)
        {
            // ObjectId.Null starts a new table instead of reading a placed one back, which the
            // edit test does by passing a table id.
            var cmdData = new PointsStaOffsetData(tr, db, ObjectId.Null, true);
            cmdData.Alignment1 = cmdData.AlignmentItems.Single(a => a.Name == "Centerline");
            // Alignment1 is set first, and UpdateAlignment(1) then recomputes that alignment's
            // columns for the rows.
            cmdData.UpdateAlignment(1);
            return cmdData;
        }

        private static ObjectId PlaceTable(Document doc, bool isDynamic, params string[] pointHandles)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = NewTableData(tr, doc.Database);
                cmdData.IsDynamic = isDynamic;
                // Answers are queued before PickPoints: first the handles for the selection, then
                // 0,200 for the table's insertion point, which the placed-table test reads back as
                // Position.
                Drawing.Answer(string.Join(" ", pointHandles), "0,200");
                cmdData.ProcessSelectedPoints(cmdData.PickPoints());
                cmdData.UpdateTable(true, out double scale);
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                // Single fails the test if the current space holds no table or more than one.
                ObjectId tableId = space.Cast<ObjectId>().Single(id => tr.GetObject(id, OpenMode.ForRead) is Table);
                tr.Commit();
                return tableId;
            }
        }

        private static void MovePoint(Document doc, string handle, double x, double y)
        {
            // The edit runs inside the MOVE command, so the dynamic tests see the table as it
            // stands after that command ends.
            doc.ExecuteCommand("MOVE", () =>
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var point = (CogoPoint)tr.GetObject(Id(doc, handle), OpenMode.ForWrite);
                    point.Location = new Point3d(x, y, point.Location.Z);
                    tr.Commit();
                }
            });
        }

        private static ObjectId Id(Document doc, string handle)
        {
            // Handles in the drawing specs are hexadecimal strings, so "200" is parsed as 0x200.
            return doc.Database.GetObjectId(false, new Handle(long.Parse(handle, System.Globalization.NumberStyles.HexNumber)), 0);
        }

        private static List<string> Column(Document doc, ObjectId tableId, int column)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var table = (Table)tr.GetObject(tableId, OpenMode.ForRead);
                // Row 0 is the title and row 1 the headers, so data starts at row 2 and Count-2
                // rows are read.
                return Enumerable.Range(2, table.Rows.Count - 2).Select(r => table.Cells[r, column].TextString).ToList();
            }
        }

        [Fact]
        public void PickedPoints_GiveRowsWithStationAndOffset_SortedByStation()
        {
            Document doc = OpenDrawing();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = NewTableData(tr, doc.Database);
                Drawing.Answer("202 201 200");
                cmdData.ProcessSelectedPoints(cmdData.PickPoints());

                // Rows come back in station order, not in the pick order 202 201 200. Point 3 at
                // 150,60 lies on the second leg, which starts at 100,0 and heads along (1,1)/√2.
                // Its distance along is (50+60)/√2 = 77.78, giving station 177.78, and its
                // distance across is (-50+60)/√2 = 7.071 to the left.
                Assert.Equal(new[] { "0+020.00", "0+050.00", "0+177.78" }, cmdData.PointData.Select(r => r[Station1]));
                // Left offsets carry a minus sign and L, right ones R: point 1 at 20,5 is 5 left,
                // and point 2 at 50,-3 is 3 right.
                Assert.Equal(new[] { "-5.000L", "3.000R", "-7.071L" }, cmdData.PointData.Select(r => r[Offset1]));
                Assert.Equal(new[] { "1", "2", "3" }, cmdData.PointData.Select(r => r["PointNumber"]));
            }
        }

        [Fact]
        public void PlacedTable_HoldsTitleHeadersAndRows()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, false, "201", "200");

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var table = (Table)tr.GetObject(tableId, OpenMode.ForRead);
                Assert.Equal(new Point3d(0, 200, 0), table.Position);
                Assert.Equal("Point Alignment Table", table.Cells[0, 0].TextString);
                Assert.Equal(new[] { "Point", "Easting", "Northing", "Description", "Station", "Offset" }, Enumerable.Range(0, 6).Select(c => table.Cells[1, c].TextString));
                // Row 2 is point 1, which has the lower station, though it was picked second.
                Assert.Equal(new[] { "1", "20.000", "5.000", "TREE", "0+020.00", "-5.000L" }, Enumerable.Range(0, 6).Select(c => table.Cells[2, c].TextString));
            }
        }

        [Fact]
        public void DynamicTable_IsRefreshedWhenALinkedPointMovesAndTheCommandEnds()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, true, "200", "201");

            // Point 1 moves to 60,4, which is station 60 and 4 left, so it now sorts after point 2
            // at station 50.
            MovePoint(doc, "200", 60, 4);

            Assert.Equal(new[] { "0+050.00", "0+060.00" }, Column(doc, tableId, 4));
            Assert.Equal(new[] { "3.000R", "-4.000L" }, Column(doc, tableId, 5));
        }

        [Fact]
        public void DynamicTable_IsRefreshedAfterAnotherDrawingWasActive()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, true, "200", "201");
            // Opening a blank drawing makes it active; switching back checks that the refresh
            // still reaches the first drawing.
            Drawing.Open();
            Application.DocumentManager.MdiActiveDocument = doc;

            MovePoint(doc, "200", 60, 4);

            Assert.Equal(new[] { "0+050.00", "0+060.00" }, Column(doc, tableId, 4));
        }

        [Fact]
        public void StaticTable_IsNotRefreshed()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, false, "200", "201");

            MovePoint(doc, "200", 60, 4);

            // Without IsDynamic the table keeps the station 20 it was placed with.
            Assert.Equal(new[] { "0+020.00", "0+050.00" }, Column(doc, tableId, 4));
        }

        [Fact]
        public void SwitchedReportSetting_FillsItsNewColumnForTheAddedPoints()
        {
            Document doc = OpenDrawing();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = NewTableData(tr, doc.Database);
                Drawing.Answer("201 200", "0,200");
                cmdData.ProcessSelectedPoints(cmdData.PickPoints());
                // The columns are added to a copy, which is then added to ReportSettings and made
                // current before the table is built.
                ReportSetting withElevation = cmdData.CurrentReportSetting.GetCopy();
                withElevation.HeaderInfo.Add(new HeaderInformation(PointsStaOffsetData.PointProperties.Single(p => p.PropertyName == "Elevation")));
                withElevation.HeaderInfo.Add(new HeaderInformation(PointsStaOffsetData.PointProperties.Single(p => p.PropertyName == "Grade")));
                cmdData.ReportSettings.Add(withElevation);
                cmdData.CurrentReportSetting = withElevation;
                cmdData.UpdateTable(true, out double scale);

                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                Table table = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().Single();
                // Column 6 is the added elevation column, with rows in station order: point 1 at
                // 10.5, then point 2 at 11.
                Assert.Equal(new[] { "10.500", "11.000" }, new[] { table.Cells[2, 6].TextString, table.Cells[3, 6].TextString });
                // A slope property is given in the drawing's grade format.
                Assert.Equal("2.50%", table.Cells[2, 7].TextString);
            }
        }

        [Fact]
        public void ReportSetting_ExportedAndImportedBack_GetsANewName()
        {
            Document doc = OpenDrawing();
            string path = Path.GetTempFileName();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = NewTableData(tr, doc.Database);
                ReportSetting setting = cmdData.CurrentReportSetting;
                setting.Title = "Stations";
                setting.HeaderInfo[1].IsWidthAutomatic = false;
                setting.HeaderInfo[1].Width = 42.5;
                // Only the edited Standard setting is written, carrying the new title and a fixed
                // width of 42.5 on column 1.
                ReportSetting.Export(new[] { setting }, path);

                // The names already present are passed in, so a clashing imported name is renamed:
                // Standard comes back as Standard (1) and becomes current.
                cmdData.ImportSettings(cmdData.ReportSettings.Select(s => s.Name).ToList(), path);

                Assert.Equal(new[] { "Standard", "Standard (1)" }, cmdData.ReportSettings.Select(s => s.Name));
                ReportSetting imported = cmdData.CurrentReportSetting;
                Assert.Equal("Standard (1)", imported.Name);
                Assert.Equal("Stations", imported.Title);
                Assert.Equal(setting.HeaderInfo.Select(h => h.GetKeyPropertyName()), imported.HeaderInfo.Select(h => h.GetKeyPropertyName()));
                Assert.Equal(42.5, imported.HeaderInfo[1].Width);
                // Column 4, Station, is a sort column in the setting, and that survives the round
                // trip.
                Assert.True(imported.HeaderInfo[4].SortBy);
            }
        }
        [Fact]
        public void EditedTable_ReadsBackWhatItWasMadeFrom_AndUpdateRewritesIt()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, true, "200", "201");

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Passing the placed table's id reads the alignment, the dynamic flag and the rows
                // back from it.
                var cmdData = new PointsStaOffsetData(tr, doc.Database, tableId, true);
                Assert.Equal("Centerline", cmdData.Alignment1.Name);
                Assert.True(cmdData.IsDynamic);
                Assert.Equal(new[] { "0+020.00", "0+050.00" }, cmdData.PointData.Select(r => r[Station1]));

                cmdData.CurrentReportSetting.HeaderInfo[4].IsSortAscending = false;
                // Column 4 is Station. Turning its sort descending and calling UpdateTable(false)
                // is asserted to rewrite the same table id with the two rows reversed.
                cmdData.UpdateTable(false, out double scale);
                tr.Commit();
            }

            Assert.Equal(new[] { "0+050.00", "0+020.00" }, Column(doc, tableId, 4));
        }

        [Fact]
        public void PointGroup_AddsItsPoints_AndAPointPastTheAlignmentHasNoStation()
        {
            Document doc = OpenDrawing();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                PointsStaOffsetData cmdData = NewTableData(tr, doc.Database);
                List<Civil3DItem> groups = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument
                    .GetPointGroupItems().Where(g => g.Name == "Trees").ToList();
                // The Trees group (TREE*) adds points 1 and 3. Picking 203 and 200 then adds 4 but
                // not a second 1, leaving 1, 3 and 4.
                cmdData.ProcessPointGroups(groups);
                Drawing.Answer("203 200");
                cmdData.ProcessSelectedPoints(cmdData.PickPoints());

                Assert.Equal(new[] { "1", "3", "4" }, cmdData.PointData.Select(r => r["PointNumber"]).OrderBy(n => n));
                // Point 4 at 250,200 lies past the alignment's end at 200,100, so its station is
                // empty.
                Assert.Equal("", cmdData.PointData.Single(r => (string)r["PointNumber"] == "4")[Station1]);

                // The first AlignmentItems entry is not Centerline, the drawing's only alignment,
                // and after UpdateAlignment every offset is empty.
                cmdData.Alignment1 = cmdData.AlignmentItems[0];
                cmdData.UpdateAlignment(1);
                Assert.All(cmdData.PointData, r => Assert.Equal("", r[Offset1]));
            }
        }

        [Fact]
        public void SortData_FollowsSortPriorityAndDirection_NumbersAsNumbers()
        {
            Document doc = Drawing.Open(
                "CogoPoint 200 number=9 location=0,0,1 raw=B",
                "CogoPoint 201 number=10 location=0,0,2 raw=A",
                "CogoPoint 202 number=11 location=0,0,3 raw=B");
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var cmdData = new PointsStaOffsetData(tr, doc.Database, ObjectId.Null, true);
                List<HeaderInformation> headers = cmdData.CurrentReportSetting.HeaderInfo.ToList();
                // Station sorting is turned off. Description sorts ascending, and Point descending
                // at priority 2. Point 10 (A) comes first, then among the B points 11 before 9, so
                // numbers compare as numbers; as text, 9 would precede 11 in descending order.
                headers[4].SortBy = false;
                headers[3].SortBy = true;
                headers[0].SortBy = true;
                headers[0].SortPriority = 2;
                headers[0].IsSortAscending = false;
                Drawing.Answer("200 201 202");
                cmdData.ProcessSelectedPoints(cmdData.PickPoints());

                Assert.Equal(new[] { "10", "11", "9" }, cmdData.PointData.Select(r => r["PointNumber"]));
            }
        }

        [Fact]
        public void Links_AreSavedWithTheDrawing_AndAnErasedTableIsUnlinked()
        {
            Document doc = OpenDrawing();
            PlaceTable(doc, true, "200");
            // The drawing is saved under its own name so the reopened document's links are read
            // from the file.
            doc.Database.SaveAs(doc.Name, DwgVersion.Current);

            Document reopened = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Open(doc.Name);
            // After reopening, the link manager holds one table, and it is linked to the alignment
            // with handle 100.
            ObjectId tableId = PointsStaOffsetApplication.LinkManager.GetTableObjIds().Single();
            Assert.Contains(Id(reopened, "100"), PointsStaOffsetApplication.LinkManager.GetLinkedObjects(tableId));
            MovePoint(reopened, "200", 70, 1);
            // Point 1 moved to 70,1 shows station 70, so the refresh also works in the reopened
            // drawing.
            Assert.Equal(new[] { "0+070.00" }, Column(reopened, tableId, 4));

            reopened.ExecuteCommand("ERASE", () =>
            {
                using (Transaction tr = reopened.Database.TransactionManager.StartTransaction())
                {
                    tr.GetObject(tableId, OpenMode.ForWrite).Erase();
                    tr.Commit();
                }
            });
            // Erasing the table inside a command removes its link.
            Assert.Empty(PointsStaOffsetApplication.LinkManager.GetTableObjIds());
        }

        [Fact]
        public void SaveCommand_DropsQueuedChangesWithoutRefreshing()
        {
            Document doc = OpenDrawing();
            ObjectId tableId = PlaceTable(doc, true, "200");

            // A point edited during QSAVE is asserted to leave the table at station 20 and the
            // update queue empty.
            doc.ExecuteCommand("QSAVE", () =>
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var point = (CogoPoint)tr.GetObject(Id(doc, "200"), OpenMode.ForWrite);
                    point.Location = new Point3d(60, 4, 0);
                    tr.Commit();
                }
            });

            Assert.Equal(new[] { "0+020.00" }, Column(doc, tableId, 4));
            Assert.Equal(0, PointsStaOffsetApplication.EntitiesToUpdate.Count);
        }
    }
}
