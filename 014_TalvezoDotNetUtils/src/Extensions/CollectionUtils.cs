using System;
using System.Collections;
using System.Collections.Generic;

namespace Talvezo.DotNet.Utils.Extensions
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrEmpty(this IEnumerable items)
        {
            if (items == null)
                return true;
            if (items is ICollection collection)
                return collection.Count == 0;
            return !items.GetEnumerator().MoveNext();
        }

        /// <summary>Adds the item unless the list already holds it; true when it was added.</summary>
        public static bool AddIfNotExists<T>(this ICollection<T> items, T item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in items)
            {
                if (seen.Add(keySelector(item)))
                    yield return item;
            }
        }

        public static object GetValueOrDefault(this IDictionary dictionary, object key, object def)
        {
            return dictionary != null && dictionary.Contains(key) ? dictionary[key] : def;
        }
    }
}
