using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AeccSHPImportExportApp;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Xunit;

namespace Tests
{
    /// <summary>Part 001 as the host loads it: its start (document events) and its commands, and the property-set hover it turns on.</summary>
    public class ShpApplicationTests
    {
        /// <summary>The plug-in loaded once, as the example (the host) loads it: Initialize, then the commands of its command class.</summary>
        private static readonly Dictionary<string, MethodInfo> Commands = Load(out Applications);
        private static readonly List<Autodesk.AutoCAD.Runtime.IExtensionApplication> Applications;

        private static Dictionary<string, MethodInfo> Load(out List<Autodesk.AutoCAD.Runtime.IExtensionApplication> applications)
        {
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            applications = Example.Program.LoadPlugIn(typeof(AeccSHPImportExportApplication).Assembly, commands);
            return commands;
        }

        [Fact]
        public void PlugInStartsAndRegistersEveryCommandUnderItsName()
        {
            Assert.IsType<AeccSHPImportExportApplication>(Assert.Single(Applications));
            string[] names =
            {
                "AeccShpImportAbout", "EditSHPCogoPointSettings", "EditSHPFeatureLineSettings", "ExportSHPCogoPointSurveyData",
                "ExportSHPFeatureLineSurveyData", "ExportSHPPropertySetToXML", "ImportSHPPalette", "ImportSHPPropertySetFromXML",
                "ImportSHPSurveyData", "ImportSHPSurveyDatabase", "PropertySetFileLinksOff", "PropertySetFileLinksOn",
                "PropertySetToolTipsOff", "PropertySetToolTipsOn", "TrimFeatureLines", "TrimFeaturesAtBoundary", "XREFCopy"
            };
            Assert.Equal(names, Commands.Keys.OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(Commands.Values, m => Assert.Equal(typeof(AeccSHPImportExportApp.Commands.AeccSHPImportExportApp), m.DeclaringType));
        }

        /// <summary>Raises the editor's point monitor as the host does when the cursor rests on the objects (none: empty space).</summary>
        private static bool Hover(Document doc, params long[] handles)
        {
            var monitor = (PointMonitorEventHandler)typeof(Editor).GetField("PointMonitor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc.Editor);
            ObjectId[] ids = handles.Select(h => doc.Database.GetObjectId(false, new Handle(h), 0)).ToArray();
            var picked = ids.Length == 0 ? new FullSubentityPath[0] : new[] { new FullSubentityPath(ids, new SubentityId()) };
            monitor?.Invoke(doc.Editor, new PointMonitorEventArgs(new InputPointContext(picked, 0)));
            return monitor != null;
        }

        [Fact]
        public void HoverFollowsTheActiveDrawingAndBadgesObjectsWithFileLinksUntilBothAreOff()
        {
            string[] lines =
            {
                "PropertySetDefinition 50 name=Links appliesToAll=True def=Photo:Text",
                "CogoPoint 100 number=1 location=0,0,0", "PropertySet object=100 definition=50 v.Photo=./tree.jpg",
            };
            Document first = Drawing.Open(lines);
            // Tooltips on turns the host's rollover tips on (the hover needs them) and the file links too.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("ROLLOVERTIPS", 0);
            Commands["PropertySetToolTipsOn"].Invoke(null, null);

            // The start's document events move the hover to the drawing made active.
            Document doc = Drawing.Open(lines);
            Assert.False(Hover(first, 0x100));
            Assert.True(Hover(doc, 0x100));
            Assert.True(new CursorBadgeUtilities().HasSupplementalCursorImage());
            Hover(doc);
            Assert.False(new CursorBadgeUtilities().HasSupplementalCursorImage());

            // Tooltips off leaves the hover to the file links, also in a drawing made active then; both off ends it.
            Commands["PropertySetToolTipsOff"].Invoke(null, null);
            doc = Drawing.Open(lines);
            Assert.True(Hover(doc, 0x100));
            Assert.True(new CursorBadgeUtilities().HasSupplementalCursorImage());
            Hover(doc);
            Commands["PropertySetFileLinksOff"].Invoke(null, null);
            Assert.False(Hover(doc, 0x100));
        }
    }
}
