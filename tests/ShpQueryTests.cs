using System.Collections.Generic;
using System.Linq;
using AeccSHPImportExportApp.Query;
using Xunit;

namespace Tests
{
    /// <summary>Part 001: the attribute query text, parsed into rows and rendered back (display, Dynamic LINQ, shapefile filter).</summary>
    public class ShpQueryTests
    {
        [Fact]
        public void QueryTextParsesAndRendersInAllThreeForms()
        {
            var rows = QueryItemBase.GetQueryItemsFromString("(NAME LIKE \"ab*\") OR (( HEIGHT >= 10 )) AND (KIND IS NOT NULL)", out bool all);

            Assert.False(all);
            Assert.Equal(new[] { "LIKE", ">=", "IS NOT NULL" }, rows.Select(r => r.QueryOp.Name));
            Assert.Equal(new[] { "NAME", "HEIGHT", "KIND" }, rows.Select(r => r.AttributeName));
            Assert.Equal(Parenthesis.TwoParen, rows[1].ParenthesisLeft);
            Assert.Equal(" ( NAME LIKE \"ab*\" ) Or  (( HEIGHT >= 10 )) And  ( KIND IS NOT NULL  )", string.Concat(rows.Select(r => r.ToString())));
            Assert.Equal(" ( NAME.StartsWith(\"ab\") ) ||  (( HEIGHT >= 10 )) &&  ( KIND IS NOT NULL  )", string.Concat(rows.Select(r => r.ToLinqQueryString())));
            Assert.Equal(" ( NAME LIKE \"ab*\" ) OR  (( HEIGHT >= 10 )) AND  ( NOT KIND NULL  )", string.Concat(rows.Select(r => r.ToSHPQueryString())));

            // A first row whose attribute begins with OR has no link to a row before it.
            QueryItem order = Assert.Single(QueryItemBase.GetQueryItemsFromString("ORDER_NO = 5", out all));
            Assert.Equal(("ORDER_NO", Operator.None), (order.AttributeName, order.PreOperator));

            // An IN row without brackets of its own ends at its value list's bracket.
            rows = QueryItemBase.GetQueryItemsFromString("KIND IN ('OAK','ASH') OR (HEIGHT > 3)", out all);
            Assert.Equal(new[] { "KIND|IN|('OAK','ASH')|None", "HEIGHT|>|3|OneParen" }, rows.Select(r => string.Join("|", r.AttributeName, r.QueryOp.Name, r.SearchValue, r.ParenthesisRight)));
        }

        [Fact]
        public void StarSelectsAllAndUnknownOperatorEndsTheRows()
        {
            Assert.Empty(QueryItemBase.GetQueryItemsFromString(" * ", out bool all));
            Assert.True(all);

            var rows = QueryItemBase.GetQueryItemsFromString("(A ~ 1) OR (B = 2)", out all);
            Assert.Single(rows);
            Assert.Equal("", rows[0].QueryOp.Name);
        }

        [Fact]
        public void DeletingEveryRowOfAQuerySelectsAll()
        {
            var holder = new QueryItemHolder("(NAME = \"A\") OR (NAME = \"B\") OR (NAME = \"C\")", null);
            // Deleting the first row leaves the next one unlinked; ticking All (*) filters nothing.
            holder.Queries[0].IsSelected = true;
            holder.DeleteRow.Execute(null);
            Assert.Equal(" ( NAME = \"B\" ) OR  ( NAME = \"C\" )", holder.GetSHPQuery());
            holder.UseAll = true;
            Assert.Equal("", holder.GetSHPQuery());

            foreach (QueryItem row in holder.Queries)
            {
                row.IsSelected = true;
            }
            var changed = new List<string>();
            holder.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            holder.DeleteRow.Execute(null);

            Assert.Empty(holder.Queries);
            Assert.Equal("*", holder.Query);
            Assert.Contains("Query", changed);

            // Empty text after select-all selects nothing.
            holder.Query = "";
            Assert.False(holder.UseAll);
            Assert.Equal("", holder.Query);
        }
    }
}
