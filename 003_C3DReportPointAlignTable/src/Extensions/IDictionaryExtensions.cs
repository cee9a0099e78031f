/*
 * Sorts string-keyed rows by an order string that can list several fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace C3DReportPointAlignTable.Extensions
{
    public static class IDictionaryExtensions
    {
        public static IEnumerable<IDictionary<string, object>> Sort(
                    this ObservableCollection<IDictionary<string, object>> data,
                    string orderByString)
        {
            // "Station, Offset desc" becomes Station ascending, then Offset descending. Only a
            // case-insensitive "desc" second token makes a field descending, and blank segments
            // are dropped.
            var orderBy = orderByString.Split(',')
                .Select(s => s.Split([' '], StringSplitOptions.RemoveEmptyEntries))
                .Where(a => a.Length > 0)
                .Select(a => new { Field = a[0], Descending = a.Length > 1 && "desc".Equals(a[1], StringComparison.InvariantCultureIgnoreCase) })
                .ToList();

            // A blank order string returns the rows unsorted.
            if (orderBy.Count == 0)
                return data;

            var expr = orderBy[0].Descending ? data.OrderByDescending(d => d[orderBy[0].Field])
                : data.OrderBy(d => d[orderBy[0].Field]);

            for (int i = 1; i < orderBy.Count; i++)
            {
                // Copying into a local gives each lambda its own clause, because the deferred sort
                // would otherwise read the final value of i.
                var orderClause = orderBy[i];
                expr = orderClause.Descending ? expr.ThenByDescending(d => d[orderClause.Field])
                    : expr.ThenBy(d => d[orderClause.Field]);
            }

            return expr;
        }
    }
}
