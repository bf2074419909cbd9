/*
 * Extension helpers over sequences: a case-insensitive set comparison of strings and a
 * null-or-empty test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class IEnumerableExtensions
    {
        public static bool IgnoreCaseSetEquals(this IEnumerable<string> source, IEnumerable<string> other)
        {
            if (source == null)
            {
                return false;
            }
            if (other == null)
            {
                return false;
            }
            // Order and duplicates don't count and other is compared with the set's comparer, so
            // {"A","b"} equals {"B","a","a"}. Two null sequences give false.
            var set = new HashSet<string>(source, StringComparer.InvariantCultureIgnoreCase);
            return set.SetEquals(other);
        }

        /// <summary>
        /// Null or empty.
        /// </summary>
        public static bool IsNull<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

    }
}
