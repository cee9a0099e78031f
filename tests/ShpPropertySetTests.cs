/*
 * Reads a property-set definition from a test drawing, round-trips it through XmlSerializer and
 * checks that the data survived. It then builds the definition in an empty drawing and reads it
 * back. Each drawing step runs inside a transaction, and the new definition has to be committed
 * before a later transaction can find it by name.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: property-set definitions read from a drawing, written to XML, read back and made in another drawing.</summary>
    public class ShpPropertySetTests
    {
        [Fact]
        public void DefinitionsGoToXmlAndIntoAnotherDrawing()
        {
            // Survey applies to two object types and has two properties, and only Depth carries a
            // unit type.
            var source = Drawing.Open("PropertySetDefinition name=Survey appliesToAll=False filter=CogoPoint,FeatureLine def=Code:Text def=Depth:Real:Distance");
            PropertySetDWGInfo info;
            using (source.Database.TransactionManager.StartTransaction())
            {
                info = source.Database.GetPropertySetInformation("PropSetExport");
            }

            var serializer = new XmlSerializer(typeof(PropertySetDWGInfo));
            var xml = new StringWriter();
            serializer.Serialize(xml, info);
            var read = (PropertySetDWGInfo)serializer.Deserialize(new StringReader(xml.ToString()));

            PropertySetDwgDefinitionInfo survey = read.PropSetInfo.Single();
            // The filter list is expected to keep the order given in the drawing.
            Assert.Equal(new[] { "CogoPoint", "FeatureLine" }, survey.AppliesToFilter.Cast<string>());
            Assert.Equal(new[] { "Code", "Depth" }, survey.Definitions.Select(d => d.Name));
            Assert.Equal(Autodesk.Aec.BuiltInType.Distance, survey.Definitions[1].UnitType.Type);
            // Code is Text with no unit, so its unit type comes back null after the round trip.
            Assert.Null(survey.Definitions[0].UnitType);

            var target = Drawing.Open();
            using (var tr = target.Database.TransactionManager.StartTransaction())
            {
                var definitions = new DictionaryPropertySetDefinitions(target.Database);
                var definition = new PropertySetDefinition();
                // The read-back info is copied onto a fresh definition before it is stored under
                // the rule's name.
                survey.AssignDataToPropertySetDefinition(definition);
                definitions.AddNewRecord(survey.Name, definition);
                tr.Commit();
            }

            using (target.Database.TransactionManager.StartTransaction())
            {
                var made = (PropertySetDefinition)new DictionaryPropertySetDefinitions(target.Database).GetAt("Survey").GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                // The data types come out in definition order.
                Assert.Equal("Text,Real", string.Join(",", made.Definitions.Select(d => d.DataType)));
                Assert.Equal(2, made.AppliesToFilter.Count);
            }
        }
    }
}
