/*
 * Helpers for observable collections: AddRange appends items one by one, so each addition raises
 * its own change notification, and does nothing for a null sequence; TryGet finds the first import
 * event whose name equals the given one exactly, case included.
 */
using AeccSHPImportExportApp.Palette;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AeccSHPImportExportApp.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> obColl, IEnumerable<T> newItems)
        {
            if (newItems == null)
            {
                return;
            }

            foreach (T item in newItems)
            {
                obColl.Add(item);
            }
        }

        public static bool TryGet(this ObservableCollection<SHPImportEvent> obColl, string importEventName, out SHPImportEvent fileEvent)
        {
            List<SHPImportEvent> matchedCol = obColl.Where(o => o.ImportEventName == importEventName).ToList();

            if (matchedCol.Count() > 0)
            {
                fileEvent = matchedCol[0];
                return true;
            }

            fileEvent = null;
            return false;
        }
    }
}
