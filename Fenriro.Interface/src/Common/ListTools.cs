/*
 * Yields a sequence's items from last to first, indexing an existing IList directly and copying
 * any other sequence into a List first.
 */
using System.Collections.Generic;

namespace Fenriro.Interface.Common
{
    public static class ListTools
    {
        public static IEnumerable<T> Reverse<T>(IEnumerable<T> items)
        {
            IList<T> list =
                items as IList<T> ?? new List<T>(items);

            for (int i = list.Count - 1; i >= 0; i--)
            {
                yield return list[i];
            }
        }
    }
}
