/*
 * Adds each item of a sequence to an observable collection one at a time, so each addition raises
 * its own change notification; a null sequence is ignored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C3DReportPointAlignTable.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> obColl, IEnumerable<T> newItems)
        {
            if (newItems == null)
                return;

            foreach(T item  in newItems)
            {
                obColl.Add(item);
            }
        }
    }
}
