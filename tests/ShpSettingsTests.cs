using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: feature-line and point rules saved to XML, read back into a drawing, and the rules chosen for a shapefile.</summary>
    public class ShpSettingsTests
    {
        private static string TempFile() { return Path.Combine(Path.GetTempPath(), "shp-settings-" + System.Guid.NewGuid().ToString("N") + ".xml"); }

        [Fact]
        public void FeatureLineRulesRoundTripAndMissingLayersAreNoted()
        {
            Drawing.Open("LayerTableRecord name=Roads");
            var saved = new FeatureLineSettings { FileNameAndPath = TempFile() };
            saved.FeatLineSettings.Add(new FeatureLineSetting { Name = "Roads", SHPFileNameFormat = "road*", LayerName = "Roads", Priority = 2, NameFormat = "R <[Next Counter(CP)]>" });
            saved.FeatLineSettings.Add(new FeatureLineSetting { Name = "Kerbs", SHPFileNameFormat = "kerb*,curb?", LayerName = "Kerbs", SiteName = "{SITELESS}" });
            FeatureLineSettings.SaveFlSettingsFile(saved);

            FeatureLineSettings read = null;
            DrawingSettings dwg = null;
            FeatureLineSettings.GetFeatureLineSettingsWindowInfo(saved.FileNameAndPath, ref read, ref dwg);

            Assert.False(read.ShouldSaveAs);
            Assert.Equal(new[] { "Roads", "Kerbs" }, read.FeatLineSettings.Select(s => s.Name));
            Assert.Equal(2, read.FeatLineSettings[0].Priority);
            Assert.True(read.FeatLineSettings[0].UseNameFormat);
            Assert.False(read.FeatLineSettings[0].UseSiteName);
            Assert.Equal(AllSettings.SitelessName, read.FeatLineSettings[1].SiteNameUI);
            // Kerbs is not in the drawing: it is listed with no id, to be made on import.
            Assert.Contains(dwg.Layers, l => l.LayerName == "Kerbs" && l.LayerId.IsNull);
            Assert.Contains(dwg.Layers, l => l.LayerName == "Roads" && !l.LayerId.IsNull);
        }

        /// <summary>
        /// Point rules are chosen the same way. (Their XML file can't be read under Mono: the serializer
        /// reaches the dynamic-block mappings, whose preview icon is a WPF type.)
        /// </summary>
        [Fact]
        public void PointRulesAreChosenByFileNamePattern()
        {
            var points = new PointSettings();
            points.CogoPointSettings.Add(new PointSetting { Name = "Trees", SHPFileNameFormat = "tree*", Priority = 3 });
            points.CogoPointSettings.Add(new PointSetting { Name = "All", SHPFileNameFormat = "*.shp,tree*", Priority = 1 });
            points.PointGroupSettings.Add(new PointGroupSetting { PointGroupName = "Trees", Query = "(KIND = 'OAK')" });

            var settings = (AllSettings)FormatterServices.GetUninitializedObject(typeof(AllSettings));
            settings.CogoPtSettings = points;
            // Every rule whose pattern matches; "All" matches twice (two of its patterns), and the importer takes the lowest priority.
            Assert.Equal(new[] { "All", "All", "Trees" }, settings.GetCogoPointSettingsByFileName("Trees_North.shp").CogoPointSettings.OrderBy(p => p.Priority).Select(p => p.Name));
            Assert.Equal(new[] { "All" }, settings.GetCogoPointSettingsByFileName("poles.shp").CogoPointSettings.Select(p => p.Name));
            Assert.Empty(settings.GetCogoPointSettingsByFileName("poles.dbf").CogoPointSettings);
            Assert.Equal("Trees", points.PointGroupSettingsString);
            Assert.Equal(" ( KIND == 'OAK' )", points.PointGroupSettings[0].LinqQuery);

            // A rule's query edited after the importer read it filters by the new query.
            PointSetting trees = points.CogoPointSettings[0];
            trees.Query = "(KIND = 'OAK')";
            Assert.Contains("OAK", trees.SHPQuery);
            trees.Query = "(KIND = 'ASH')";
            Assert.Contains("ASH", trees.SHPQuery);
        }

        /// <summary>A rule's property set that the drawing lacks is listed ticked, so OK in its window keeps it.</summary>
        [Fact]
        public void RulePropertySetsMissingFromTheDrawingStayTicked()
        {
            var setting = new FeatureLineSetting { PropSetInfo = new List<PropertySetInformation> { new PropertySetInformation { PropertySetName = "Survey", AttributeNames = new List<string> { "CODE" } } } };

            var tree = setting.GetPropSetTreeViewModel(new PropertySetDWGInfo());
            Assert.True(Assert.Single(tree.PropSetInfo).IsChecked);
            setting.SetPropSetInfoFromTreeViewModel(tree);

            Assert.Equal(new[] { "CODE" }, Assert.Single(setting.PropSetInfo).AttributeNames);
        }

        [Fact]
        public void NameTemplatesFillStyleAndCounter()
        {
            var setting = new FeatureLineSetting { StyleName = "road edge" };
            var taken = new List<string> { "ROAD EDGE 1" };

            Assert.Equal("ROAD EDGE 2", setting.GetNextAvailableName(taken, new List<SHPAttribute>(), "<[Style Name(CU)]> <[Next Counter(CP)]>"));
            Assert.Equal("Road Edge-Main 1", setting.GetNextAvailableName(taken, new List<SHPAttribute> { new SHPAttribute { AttributeName = "ST", AttributeValue = "Main" } }, "<[Style Name(CT)]>-{ST} <[Next Counter(CP)]>"));
            // A taken plain name gets a counter appended, counting on from the first (1) that the template would give.
            Assert.Equal("Kerb2", setting.GetNextAvailableName(new List<string> { "Kerb" }, new List<SHPAttribute>(), "Kerb"));
            Assert.Contains("ROAD EDGE 2", taken);
        }
    }
}
