using System.Collections.Generic;

namespace alroVel.Collections
{
    public static class CollectionExtensions
    {
        public static T[] ToArray<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);
            return list.ToArray();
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
                dict[pair.Key] = pair.Value;
            }
            return dict;
        }
    }
}
