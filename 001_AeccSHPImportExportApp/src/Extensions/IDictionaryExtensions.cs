using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AeccSHPImportExportApp.Extensions
{
    public static class IDictionaryExtensions
    {
        /// <summary>
        /// Sorts the specified data collection using the variable- needs IDictionary extension
        /// </summary>
        /// <param name="data">The data collection.</param>
        /// <param name="orderByString">The order by string.</param>
        /// <returns></returns>
        public static IEnumerable<IDictionary<string, object>> Sort(this ObservableCollection<IDictionary<string, object>> data, string orderByString)
        {
            // Each comma-separated part must be "field direction", e.g. "Name asc,Area desc"; a
            // part missing its direction word fails on a[1].
            var orderBy = orderByString
                              .Split(',')
                              .Select(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                              .Where(a => a.Length > 0)
                              .Select(a => new OrderClause<string, bool>(a[0], a[1].Equals("desc", StringComparison.InvariantCultureIgnoreCase)))
                              .ToList();
            // Blank parts are skipped, so an empty or blank order string gives no clauses and the
            // data is returned unsorted.
            if (orderBy.Count == 0)
            {
                return data;

            }

            var o = (orderBy[0].Descending)
                        ? data.OrderByDescending(d => d[orderBy[0].Field])
                        : data.OrderBy(d => d[orderBy[0].Field]);

            for (int i = 1; i < orderBy.Count; i++)
            {
                var orderClause = orderBy[i];
                // orderClause is copied per loop pass, so each deferred lambda keeps its own field
                // rather than the last one.
                o = (orderClause.Descending)
                        ? o.ThenByDescending(d => d[orderClause.Field])
                        : o.ThenBy(d => d[orderClause.Field]);
            }

            return o;
        }
    }
}
