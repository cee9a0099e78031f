/*
 * Builds a row type at run time from field names and types, fills it from ExpandoObjects, and
 * filters the rows with Dynamic LINQ text made by the query parser.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using AeccSHPImportExportApp.Query;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: typed rows made from ExpandoObjects and filtered with the query's Dynamic LINQ text.</summary>
    public class ShpQueryRowsTests
    {
        [Fact]
        public void DynamicLinqFiltersTypedRows()
        {
            var fields = QueryObjectBuilder.GetQueryFields(new List<QueryObjectProperty>
            {
                new QueryObjectProperty { PropertyName = "NAME", ObjectType = typeof(string) },
                new QueryObjectProperty { PropertyName = "HEIGHT", ObjectType = typeof(double) },
            });
            var builder = new QueryObjectBuilder(fields);
            var rows = builder.GetObjectList();
            // The third row has a null NAME, and the last row gives HEIGHT as the text "15".
            foreach (var (name, height) in new (string, object)[] { ("abc", 12.0), ("abd", 8.0), (null, 20.0), ("xab", "15") })
            {
                IDictionary<string, object> row = new ExpandoObject();
                row["NAME"] = name;
                row["HEIGHT"] = height;
                rows.Add(QueryObjectBuilder.CreateQueryObject(builder, row));
            }

            var items = QueryItemBase.GetQueryItemsFromString("(NAME LIKE \"ab*\") AND (HEIGHT >= 10)", out bool _);
            string linq = string.Concat(items.Select(i => i.ToLinqQueryString()));

            // Only "abc" at 12 passes, because "abd" is below 10 and "xab" does not start with
            // "ab".
            Assert.Equal(1, rows.AsQueryable().Where(linq).Count());
            // The values 12, 20 and the text "15" all count, so the text is compared as a number.
            Assert.Equal(3, rows.AsQueryable().Where("HEIGHT > 10").Count());
            // The row with a null NAME is expected to match the empty text.
            Assert.Equal(1, rows.AsQueryable().Where("NAME == \"\"").Count());
        }
    }
}
