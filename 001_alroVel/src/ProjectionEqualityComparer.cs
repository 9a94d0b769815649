/*
 * Builds equality comparers that compare items by a key projected from each, for dictionaries,
 * Distinct and similar uses; Create wraps the projection in a private comparer that relies on the
 * key type's default equality.
 */
using System;
using System.Collections.Generic;

namespace alroVel
{
    /// <summary>
    /// Compares items by a key taken from them.
    /// </summary>
    public class ProjectionEqualityComparer<T>
    {
        public static IEqualityComparer<T> Create<TKey>(Func<T, TKey> projection)
        {
            return new Comparer<TKey>(projection);
        }

        private class Comparer<TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> projection;

            public Comparer(Func<T, TKey> projection)
            {
                this.projection = projection;
            }

            public bool Equals(T x, T y)
            {
                // Two nulls are equal and a null never equals a non-null, so the projection is
                // never called with null.
                if (x == null || y == null)
                {
                    return x == null && y == null;
                }
                return EqualityComparer<TKey>.Default.Equals(projection(x), projection(y));
            }

            public int GetHashCode(T obj)
            {
                // Null hashes to 0; otherwise the key's hash, which agrees with Equals because
                // both use the key's default comparer.
                return obj == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(projection(obj));
            }
        }
    }
}
