/*
 * Builds a TIN surface with three breaklines, loads its crossings into CrossingBreaklinesMainVM,
 * and checks three things. The first is each crossing's names, place and elevation difference. The
 * second is the threshold filter on CrossingDatas. The third is how selecting rows adds or removes
 * transient circle markers and moves the view. Each test calls LoadCrossings for a fresh drawing
 * and view model.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3DReportBreakline.Models;
using Xunit;

namespace Tests
{
    /// <summary>Part 002: the crossings of a surface's breaklines, their filter, markers and pan.</summary>
    public class BreaklineTests
    {
        /// <summary>
        /// Ridge crosses Ditch at 50,50. Ditch meets Wall at Wall's corner 70,30 (one crossing, not
        /// two). Ridge and Wall don't cross: Wall's first leg is beside Ridge, its second parallel.
        /// </summary>
        private static CrossingBreaklinesMainVM LoadCrossings()
        {
            Document doc = Drawing.Open("TinSurface 100 name=EG breakline=Ridge:0,0,10;100,100,20 breakline=Ditch:0,100,8;100,0,12 breakline=Wall:70,0,15;70,30,15;100,60,16");
            var mainVM = new CrossingBreaklinesMainVM();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The surface is opened ForRead inside the transaction, and LoadCrossingDatas runs
                // while it is open; it is disposed without a commit.
                mainVM.LoadCrossingDatas((TinSurface)tr.GetObject(CivilApplication.ActiveDocument.GetSurfaceIds()[0], OpenMode.ForRead));
            }
            return mainVM;
        }

        [Fact]
        public void Crossings_HaveNamesPlaceAndElevationDifference()
        {
            CrossingBreaklinesMainVM mainVM = LoadCrossings();

            // The difference is Breakline1 minus Breakline2 at the crossing. At 50,50 Ridge is
            // 10+0.5*10=15 and Ditch 8+0.5*4=10, giving 5. At 70,30 Ditch is 8+0.7*4=10.8 and Wall
            // 15, giving -4.2.
            Assert.Equal(new[] { "Ridge|Ditch|50.000|50.000|5.000", "Ditch|Wall|70.000|30.000|-4.200" },
                mainVM.CrossingDatas.Select(c => string.Join("|", c.Breakline1Name, c.Breakline2Name, c.Easting, c.Northing, c.ElevationDifference)));
        }

        [Fact]
        public void Threshold_KeepsCrossingsWithSmallerDifference()
        {
            CrossingBreaklinesMainVM mainVM = LoadCrossings();

            // The filter compares magnitudes and keeps only differences strictly below the
            // threshold. 4.5 keeps |-4.2| but not 5, 4.2 drops both, and 0 turns filtering off.
            mainVM.ElevDifferenceThreshold = 4.5;
            Assert.Equal(new[] { "-4.200" }, mainVM.CrossingDatas.Select(c => c.ElevationDifference));
            mainVM.ElevDifferenceThreshold = 4.2;
            Assert.Empty(mainVM.CrossingDatas);
            mainVM.ElevDifferenceThreshold = 0;
            Assert.Equal(2, mainVM.CrossingDatas.Count);
        }

        [Fact]
        public void SelectedCrossings_AreMarkedAndPannedTo()
        {
            CrossingBreaklinesMainVM mainVM = LoadCrossings();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ViewTableRecord View() => ed.GetCurrentView();
            var shown = TransientManager.CurrentTransientManager.Transients;
            int before = shown.Count;
            ed.Document.Database.Cannoscale = new AnnotationScale { Name = "1:100", Scale = 0.01 };

            mainVM.CrossingDatas[0].IsSelected = true;
            mainVM.CrossingDatas[1].IsSelected = true;
            mainVM.SelectionChanged.Execute(null);
            // One transient circle is added for each selected crossing.
            Assert.Equal(before + 2, shown.Count);
            Assert.Equal(1.5, ((Circle)shown.Last()).Radius, 9);
            // The view centres between the selected crossings, where 50,50 and 70,30 give 60,40,
            // and its 20 by 20 size matches their spread.
            Assert.Equal(new[] { 60.0, 40.0, 20.0, 20.0 }, new[] { View().CenterPoint.X, View().CenterPoint.Y, View().Width, View().Height });

            // Changing IsSelected alone, without SelectionChanged, already removes that crossing's
            // marker, so the marker count follows the flag.
            mainVM.CrossingDatas[0].IsSelected = false;
            mainVM.CrossingDatas[1].IsSelected = true;
            Assert.Equal(before + 1, shown.Count);
            mainVM.PanToSelection.Execute(null);
            // With one crossing left, PanToSelection centres on 70,30 and keeps the 20 width.
            Assert.Equal(new[] { 70.0, 30.0, 20.0 }, new[] { View().CenterPoint.X, View().CenterPoint.Y, View().Width });
            mainVM.CrossingDatas[1].IsSelected = false;
            Assert.Equal(before, shown.Count);
        }
    }
}
