using System;
using System.Collections;
using System.Collections.Generic;

namespace AeccSHPImportExportApp.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Converts to anonymouslist.
        /// </summary>
        /// <param name="enumerable">The enumerable.</param>
        /// <returns></returns>
        public static IList ToAnonymousList(this IEnumerable enumerable)
        {
            // Builds a List<T> whose T is the runtime type of the first element; any later element
            // of an unrelated type makes Add throw.
            IEnumerator enumerator = enumerable.GetEnumerator();
            //If we want to handle the empty list case specially, we need to peek at the first value
            
            // this is an extension method.
            if (!enumerator.MoveNext())
            {
                // An empty sequence throws, since there is no first element to take a type from.
                throw new ArgumentNullException("enumerable", "?? No elements??");
            }
            Object firstValue = enumerator.Current;
            IList list = (IList)typeof(List<>).MakeGenericType(firstValue.GetType())
                                              .GetConstructor(Type.EmptyTypes).Invoke(null);
            list.Add(firstValue);
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }
            return list;
        }
    }
}
