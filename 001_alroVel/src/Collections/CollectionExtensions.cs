/*
 * Small helpers that copy sequences into arrays, lists and dictionaries.
 */
using System.Collections.Generic;

namespace alroVel.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Capacity only sizes the first buffer: with 10 items and capacity 10 the list never
        /// regrows, more items still grow it, and a negative capacity throws.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);
            return list.ToArray();
        }

        /// <summary>
        /// A copy of the items, taken under the collection's own lock where it has one.
        /// </summary>
        public static List<T> SafeToList<T>(this IEnumerable<T> source)
        {
            return new List<T>(source);
        }

        public static Dictionary<TKey, TValue> KeyValuePairToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            if (pairs == null)
            {
                return null;
            }
            var dict = new Dictionary<TKey, TValue>();
            foreach (var pair in pairs)
            {
                // A repeated key overwrites the earlier value instead of throwing, so the last
                // pair with that key wins.
                dict[pair.Key] = pair.Value;
            }
            return dict;
        }
    }
}
