/*
 * Checks two import paths against a simulated drawing: survey points and figures turned into cogo
 * points and feature lines, and objects copied out of an xref. The survey test writes a survey
 * file and a translation table into a fresh temp folder and points the shared static working
 * folder at it. It then fills the private static settings property and invokes the two private
 * static import steps by name inside one committed transaction. The xref test writes an xref
 * drawing and a host drawing that attaches it, queues pick answers and runs the copy command. Both
 * tests read results back in a second transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.SurveyDatabase;
using AeccSHPImportExportApp.XCopy;
using Autodesk.AECC.Interop.Survey;
using Autodesk.AECC.Interop.UiSurvey;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: a survey database imported into cogo points and feature lines (ImportSHPSurveyDatabase), and objects copied out of an xref (XREFCopy).</summary>
    public class ShpSurveyXrefTests
    {
        private static string TempFolder()
        {
            // A fresh GUID in "N" form (32 hex digits, no dashes) gives each test its own folder,
            // so runs never share files; the folder is not deleted afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "shp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The command's points and figures steps, after its settings window (WPF, not under Mono).
        /// The settings' constructor reads the palette's drawing information, whose WPF fields
        /// can't load under Mono, so the duplicate rules are set on an instance made without it.
        /// </summary>
        [Fact]
        public void SurveyPointsAndFiguresBecomeCogoPointsAndMappedFeatureLines()
        {
            string folder = TempFolder();
            File.WriteAllLines(Path.Combine(folder, "Topo.survey"), new[]
            {
                "SurveyPoint number=1 name=P1 location=100,200,10 description=TREE",
                "SurveyPoint number=2 name=P2 location=110,200,11 description=POLE",
                "SurveyPoint number=3 location=120,200,12 description=STUMP", "SurveyPoint number=4 location=130,200,13 description=STUMP",
                "SurveyFigure name=EP1 style=EDGE layer=V-EP vertices=0,0,1;10,0,2;20,5,3 xp.Source=GPS"
            });
            string translation = Path.Combine(folder, "translation.csv");
            // Lines starting with "%section" open a table: Layers maps survey layer V-EP to
            // drawing layer C-EDGE, and Styles maps EDGE to style Curb on site Roads, which the
            // layer, style and site asserts below check.
            File.WriteAllLines(translation, new[] { "%section,Layers", "Survey,Drawing", "V-EP,C-EDGE", "%section,Styles", "Survey,Style,Site", "EDGE,Curb,Roads" });
            CivilApplication.SurveyProjects.WorkingFolder = folder;
            // As in a new drawing, points take their style from the all-points group (their palette record names it).
            Document doc = Drawing.Open("FeatureLineStyle name=Standard", "FeatureLineStyle name=Curb", "PointStyle 10 name=Standard",
                "PointGroup name=\"All Points\" numbers=* pointstyle=10", "CogoPoint number=1 name=Old location=0,0,0");

            var surveyApp = new AeccSurveyApplicationClass();
            surveyApp.Init((Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication);
            var surveyDb = (AeccSurveyDatabase)surveyApp.ActiveDocument.Database;
            var settings = (SurveyDbImportSettings)FormatterServices.GetUninitializedObject(typeof(SurveyDbImportSettings));
            settings.DupIdResolutionSettings = new DuplicateIdentityResolutionSettings();
            // The property name must match exactly as spelled; with any other name GetProperty
            // returns null and SetValue throws NullReferenceException.
            typeof(SHPImportSurveyDatabase).GetProperty("SurveyDbImportSttings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
            var importEvent = new SHPImportEvent(null) { ImportEventName = "Survey" };
            // Both records share one import event; the count check after the asserts reads how
            // many objects each record received.
            SHPFile points = new SHPFile(importEvent) { SHPFileName = "Points" }, lines = new SHPFile(importEvent) { SHPFileName = "Lines" };
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // Invoke passes arguments by position, so their order and types must match the
                // private step's parameters or the call throws before the step runs.
                Import("GetSurveyPointsToCogoPts", surveyDb, CivilApplication.ActiveDocument, surveyDb.Projects[0], points);
                Import("GetSurveyFiguresToFeatureLines", surveyDb, surveyDb.Projects[0], new SurveyImportMappings(translation, false), lines);
                // Without Commit, disposing the transaction would roll back the new points and
                // lines, and the reads below would find none.
                tr.Commit();
            }

            // Worked example: survey 1 becomes 2 because Old holds 1, then survey 2 becomes 3, and
            // survey 3 and 4 move to 4 and 5 since 3 and 4 are taken by then; Trim drops the
            // leading space of unnamed points.
            using (doc.TransactionManager.StartTransaction())
            {
                // Point 1 is taken, so P1 takes the next free number, and so on; unnamed points stay unnamed.
                Assert.Equal(new[] { "Old 1", "P1 2 TREE", "P2 3 POLE", "4 STUMP", "5 STUMP" }, ShpTrimTests.All<CogoPoint>(doc).Select(p => (p.PointName + " " + p.PointNumber + " " + p.RawDescription).Trim()));
                FeatureLine ep = ShpTrimTests.All<FeatureLine>(doc).Single();
                // IsNotType checks the exact runtime type, so this fails only when the object's
                // type is SurveyFigure itself.
                Assert.IsNotType<SurveyFigure>(ep);
                Assert.Equal("EP1", ep.Name);
                Assert.Equal("C-EDGE", ep.Layer);
                Assert.Equal("Curb", ep.StyleName);
                Assert.Equal("Roads", ((Site)ep.SiteId.GetObject(OpenMode.ForRead)).Name);
                Assert.Equal("0,0,1;10,0,2;20,5,3", ShpTrimTests.Points(ep));
                // Single requires exactly one property in that set, the one carrying the figure's
                // xp.Source value.
                Assert.Equal("GPS", AeccSHPImportExportApp.PropertySets.PropertySetTools.GetProperties(ep)["Land XML X Properties"].Single().AttributeValue);
                // The command adds each record that holds objects to the import event.
                Assert.Equal((4, 1), (points.SHPPoints.Points.Count, lines.SHPFeatureLines.SHPFeatureLinesCollection.Count));
            }
        }

        private static void Import(string step, params object[] args)
        {
            // Invoke wraps any exception thrown inside the step in a TargetInvocationException, so
            // a failing step surfaces under that type.
            typeof(SHPImportSurveyDatabase).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void CogoPointAndFeatureLineAreCopiedOutOfAnXref()
        {
            string folder = TempFolder();
            File.WriteAllLines(Path.Combine(folder, "site.txt"), new[]
            {
                "PointStyle 10 name=Tree", "LabelStyle 11 name=Elevation", "LayerTableRecord 12 name=Trees", "LayerTableRecord 13 name=Edges",
                "FeatureLineStyle 14 name=Curb", "Site 15 name=Roads",
                "CogoPoint 20 number=7 name=T7 location=5,5,1 raw=TREE style=10 labelstyle=11 layer=Trees",
                "CogoPoint 23 number=9 name=T9 location=6,6,1 raw=TREE style=10 layer=Trees",
                "FeatureLine 21 name=EP site=15 style=14 layer=Edges vertices=0,0,1;10,0,2",
                "Polyline 22 vertices=20,0,0;30,0,0;30,10,0 closed=True layer=Edges"
            });
            string host = Path.Combine(folder, "host.txt");
            // The block record's path is relative to the host file, and the reference at 0,0,0
            // leaves xref coordinates unchanged; the host's own point already holds number 7.
            File.WriteAllLines(host, new[] { "CogoPoint 30 number=7 name=Host location=0,0,0", "BlockTableRecord 40 owner=2 name=Site path=site.txt", "BlockReference 41 block=40 position=0,0,0" });
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Open(host);
            // Two nested picks (xref reference 41, then the object in the xref drawing), then Enter.
            Drawing.Answer("41/20", "41/21", "41/22", "41/23", "");
            new XrefCopy().XrefCopyCommand();

            using (doc.TransactionManager.StartTransaction())
            {
                CogoPoint tree = ShpTrimTests.All<CogoPoint>(doc).Single(p => p.PointName == "T7");
                // Number 7 is taken by the host point Host, so the copied T7 takes 8.
                Assert.Equal(8u, tree.PointNumber);
                Assert.Equal("(5,5,1)", tree.Location.ToString());
                // The style is checked by name, so the copied point must refer to a style called
                // Tree in the host drawing.
                Assert.Equal("Tree", ((StyleBase)tree.StyleId.GetObject(OpenMode.ForRead)).Name);
                Assert.Equal("Trees", tree.Layer);
                // A point with no label style is copied whole too.
                Assert.Equal("Trees", ShpTrimTests.All<CogoPoint>(doc).Single(p => p.PointName == "T9").Layer);
                FeatureLine ep = ShpTrimTests.All<FeatureLine>(doc).Single();
                Assert.Equal(new[] { "EP", "Curb", "Edges", "0,0,1;10,0,2" }, new[] { ep.Name, ep.StyleName, ep.Layer, ShpTrimTests.Points(ep) });
                Assert.Equal("Roads", ((Site)ep.SiteId.GetObject(OpenMode.ForRead)).Name);
                // Single requires that exactly one polyline arrived, and Closed checks that the
                // closed flag from the xref survived the copy.
                Assert.True(ShpTrimTests.All<Polyline>(doc).Single().Closed);
            }
        }
    }
}
