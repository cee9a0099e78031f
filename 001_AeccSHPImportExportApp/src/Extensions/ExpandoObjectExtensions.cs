/*
 * Reads a named member of an ExpandoObject through its IDictionary view, reporting success only
 * when the member exists and holds a non-null value; a null object gives false with value null.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace AeccSHPImportExportApp.Extensions
{
    // the following extension method has been added to work with expando objects
    public static class ExpandoObjectExtensions
    {
        public static bool TryGetValue(this ExpandoObject expandoObj, string propName, out object value)
        {
            IDictionary<string, object> expandoDict = expandoObj as IDictionary<string, object>;

            if (expandoDict == null)
            {
                value = null;
                return false;
            }

            return expandoDict.TryGetValue(propName, out value) && value != null;
        }
    }
}
