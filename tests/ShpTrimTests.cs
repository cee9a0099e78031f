/*
 * Sets up drawings from text specs, scripts the prompts with Drawing.Answer, and runs either the
 * trim command or the boundary trim. It then reads model space back in a new transaction to check
 * which pieces survived. The All and Points helpers have to run inside an open transaction because
 * they open objects for read. Feature lines keep their style, layer, site and property sets
 * through a trim, and plain lines are split.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AeccSHPImportExportApp.Trim;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: feature lines and other curves trimmed where they cross other curves (TrimFeatureLines) or a boundary (TrimFeaturesAtBoundary).</summary>
    public class ShpTrimTests
    {
        /// <summary>The model-space objects of a type (in an open transaction).</summary>
        internal static List<T> All<T>(Document doc) where T : Entity
        {
            var db = doc.Database;
            // Opens the block table and then its model-space record, both for read.
            var modelSpace = (BlockTableRecord)((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
            // Opens every entity id in model space and keeps those of type T, in model-space
            // order.
            return modelSpace.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<T>().ToList();
        }

        /// <summary>A feature line's points as x,y,z;...</summary>
        internal static string Points(FeatureLine fl) { return string.Join(";", fl.GetPoints(FeatureLinePointType.PIPoint).Select(p => p.X + "," + p.Y + "," + p.Z)); }

        [Fact]
        public void PickedPieceOfAFeatureLineIsTrimmedAtTheCurveItCrosses()
        {
            // EP runs from 0,0,10 to 10,0,20 and Cross lies at x = 5, so they cross halfway, where
            // the elevation is 15.
            Document doc = Drawing.Open("LayerTableRecord name=Edges", "FeatureLineStyle 10 name=Curb",
                "FeatureLine 20 name=EP style=10 layer=Edges vertices=0,0,10;10,0,20",
                "FeatureLine 21 name=Cross vertices=5,-5,0;5,5,0");
            // The part of EP past the crossing is picked; Enter ends the command.
            Drawing.Answer("20@8,0", "");
            // The command takes the scripted answers: the pick on object 20 at 8,0, then the empty
            // answer.
            SHPTrim.RunTrimCommand();

            using (doc.TransactionManager.StartTransaction())
            {
                FeatureLine ep = All<FeatureLine>(doc).Single(f => f.Name == "EP");
                // The picked piece beyond x = 5 is gone, and the new end carries the interpolated
                // elevation of 15.
                Assert.Equal("0,0,10;5,0,15", Points(ep));
                Assert.Equal("Curb", ep.StyleName);
                Assert.Equal("Edges", ep.Layer);
                Assert.Equal("5,-5,0;5,5,0", Points(All<FeatureLine>(doc).Single(f => f.Name == "Cross")));
            }
        }

        [Fact]
        public void ObjectsCrossingABoundaryKeepTheirPiecesOnTheChosenSide()
        {
            // EP rises 1 per unit of x from -5 to 15, so it meets the square's edges x = 0 and x =
            // 10 at elevations 5 and 15; the Line at x = 5 meets y = 0 and y = 10.
            Document doc = Drawing.Open("FeatureLineStyle 10 name=Curb", "Site 11 name=Roads",
                "PropertySetDefinition 12 name=Survey appliesToAll=True def=Code:Text",
                "FeatureLine 20 name=EP style=10 site=11 vertices=-5,5,0;15,5,20",
                "PropertySet 13 object=20 definition=12 v.Code=EDGE",
                "Line 21 start=5,-5,0 end=5,20,0");
            // The boundary is drawn (four points, Enter closes it), then the objects are selected.
            Drawing.Answer("0,0", "10,0", "10,10", "0,10", "", "20 21");
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                ObjectId boundaryId = AeccSHPImportExportApp.Jigs.BulgePolyJig.RunBulgePolyJig();
                // The selection filter comes from GetCurveTypedValues with null, and the chosen
                // ids go to TrimAtBoundary.
                Assert.True(SHPTrim.GetCurves("Select: ", "Remove: ", SHPTrim.GetCurveTypedValues(null), out List<ObjectId> objIds));
                // Inside the boundary is trimmed away: the pieces outside stay.
                SHPTrim.TrimAtBoundary(boundaryId, objIds, false, true, true);
                tr.Commit();
            }

            using (doc.TransactionManager.StartTransaction())
            {
                List<FeatureLine> pieces = All<FeatureLine>(doc);
                Assert.Equal(new[] { "-5,5,0;0,5,5", "10,5,15;15,5,20" }, pieces.Select(Points));
                // The second piece gets a new name, EP1.
                Assert.Equal(new[] { "EP", "EP1" }, pieces.Select(f => f.Name));
                Assert.All(pieces, f => Assert.Equal("Roads", ((Site)f.SiteId.GetObject(OpenMode.ForRead)).Name));
                // Both pieces carry the Survey property set with its Code value.
                Assert.All(pieces, f => Assert.Equal("EDGE", AeccSHPImportExportApp.PropertySets.PropertySetTools.GetProperties(f)["Survey"].Single().AttributeValue));
                Assert.Equal(new[] { "-5..0", "10..20" }, All<Line>(doc).Select(l => l.StartPoint.Y + ".." + l.EndPoint.Y));
            }
        }

        [Fact]
        public void AutomaticSelectionTrimsAnObjectCrossingOnlyTheClosingEdge()
        {
            Document doc = Drawing.Open("Line 21 start=-5,5,0 end=5,5,0");
            // The jig's boundary: its last edge, from 0,10 back to 0,0, is the only one the line crosses.
            Drawing.Answer("0,0", "10,0", "10,10", "0,10", "");
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                ObjectId boundaryId = AeccSHPImportExportApp.Jigs.BulgePolyJig.RunBulgePolyJig();
                // The private GetObjectsCrossingBoundary is reached through reflection, and it
                // finds the line even though the line crosses only the edge that closes the
                // boundary.
                var objIds = (List<ObjectId>)typeof(SHPTrim).GetMethod("GetObjectsCrossingBoundary", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { doc.Editor, boundaryId, null });
                // Here the first flag is true, and the piece inside the boundary is what remains,
                // unlike the test above, where false left the outside pieces.
                SHPTrim.TrimAtBoundary(boundaryId, objIds, true, true, true);
                tr.Commit();
            }

            using (doc.TransactionManager.StartTransaction())
            {
                Assert.Equal(new[] { "0..5" }, All<Line>(doc).Select(l => l.StartPoint.X + ".." + l.EndPoint.X));
            }
        }

        [Fact]
        public void AClosed3dPolylineBoundaryTrims()
        {
            Document doc = Drawing.Open("Polyline3d 30 vertices=0,0,1;10,0,2;10,10,3;0,10,4 closed=True", "Line 21 start=5,-5,0 end=5,5,0");
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The objects are found by handles 0x30 and 0x21, which match the numbers given in
                // the drawing text.
                SHPTrim.TrimAtBoundary(doc.Database.GetObjectId(false, new Handle(0x30), 0), new List<ObjectId> { doc.Database.GetObjectId(false, new Handle(0x21), 0) }, true, true, true);
                tr.Commit();
            }

            using (doc.TransactionManager.StartTransaction())
            {
                // The line crosses y = 0, and only its part inside the boundary, 0 to 5, is left.
                Assert.Equal(new[] { "0..5" }, All<Line>(doc).Select(l => l.StartPoint.Y + ".." + l.EndPoint.Y));
            }
        }
    }
}
