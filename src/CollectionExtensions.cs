/*
 * Adds an index-based Any for IList that stops at the first element the filter accepts, and
 * returns false when the list is empty.
 */
using System.Collections.Generic;

namespace thaums {
    static class CollectionExtensions {
        public static bool Any<T>(this IList<T> source, System.Func<T, bool> filter) {
            for (int idx = 0; idx < source.Count; idx++) {
                if (filter(source[idx]))
                    return true;
            }
            return false;
        }
    }
}
