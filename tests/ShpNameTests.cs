/*
 * Exercises the string extensions that fill name templates from shapefile attributes, pick a free
 * name among taken ones, and match file names against wildcard patterns.
 */
using System.Collections.Generic;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Settings;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: names made from templates, attributes and counters, and shapefile name patterns.</summary>
    public class ShpNameTests
    {
        [Fact]
        public void TemplatesTakeAttributesAndTheNextFreeCounter()
        {
            var atts = new List<SHPAttribute> { new SHPAttribute { AttributeName = "ROAD", AttributeValue = "Main" } };
            // Only the braced attribute name is replaced by its value, and the counter token is
            // left for a later step.
            Assert.Equal("Main-<[Next Counter(CP)]>", "{ROAD}-<[Next Counter(CP)]>".ReplaceAttributes(atts));
            // Only the counter token comes back, and the leading "A " is dropped.
            Assert.Equal("<[Next Counter(CP)]>", "A <[Next Counter(CP)]>".GetNextCounterString());
            Assert.Equal(105, "{N}".GetPointNumberFromAttributes(new List<SHPAttribute> { new SHPAttribute { AttributeName = "N", AttributeValue = 105 } }));
        }

        [Fact]
        public void TakenNamesGetTheNextNumber()
        {
            // With "Pipe 3" and "Pipe1" taken, the expected free name is "Pipe2", with no space; a
            // bracketed counter keeps its brackets.
            Assert.Equal("Pipe2", "Pipe 3".CheckNameAndIncrement(new List<string> { "Pipe 3", "Pipe1" }));
            Assert.Equal("Copy (2)", "Copy (1)".CheckNameAndIncrement(new List<string> { "Copy (1)" }));
        }

        [Fact]
        public void FileNamePatternsMatchWithWildcardsIgnoringCase()
        {
            Assert.True("roads*".IsMatchWithWildcardCaseInsensitive("Roads_2020.shp"));
            Assert.True("r?ad.shp".IsMatchWithWildcardCaseInsensitive("ROAD.SHP"));
            // The pattern is anchored at the start, so a name that only contains "roads" does not
            // match.
            Assert.False("roads*".IsMatchWithWildcardCaseInsensitive("old_roads.shp"));
            Assert.False("roads*".IsMatchWithWildcardCaseInsensitive(null));
        }
    }
}
