using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>Adds the entry unless the dictionary already holds the key; true when it was added.</summary>
        public static bool AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                return false;
            dictionary.Add(key, value);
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

        /// <summary>Removes every entry whose key starts with the prefix, calling onRemoved with each removed value.</summary>
        public static void RemoveStartsWith<TValue>(this IDictionary<string, TValue> dictionary, string prefix, Action<TValue> onRemoved = null)
        {
            foreach (var key in dictionary.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                var value = dictionary[key];
                dictionary.Remove(key);
                onRemoved?.Invoke(value);
            }
        }

        /// <summary>Sorts the numbers and splits them into runs of consecutive values: 5, 6, 7, 10 gives [5, 6, 7] and [10].</summary>
        public static List<List<int>> FindConsecutiveSequences(this IEnumerable<int> numbers)
        {
            var sequences = new List<List<int>>();
            foreach (var n in numbers.Distinct().OrderBy(n => n))
            {
                if (sequences.Count == 0 || sequences[sequences.Count - 1].Last() != n - 1)
                    sequences.Add(new List<int>());
                sequences[sequences.Count - 1].Add(n);
            }
            return sequences;
        }

        /// <summary>Sorts the keys in place (ordinal), moving the values with them; empty keys go to the end.</summary>
        public static void Sort2ArraysIgnoreEmpty<T>(this string[] keys, T[] values)
        {
            var pairs = keys.Select((k, i) => new KeyValuePair<string, T>(k, values[i]))
                .OrderBy(p => string.IsNullOrEmpty(p.Key) ? 1 : 0)
                .ThenBy(p => p.Key, StringComparer.Ordinal)
                .ToList();
            for (int i = 0; i < pairs.Count; i++)
            {
                keys[i] = pairs[i].Key;
                values[i] = pairs[i].Value;
            }
        }

        /// <summary>Splits each value on the separator and returns the distinct non-empty parts in first-seen order.</summary>
        public static IEnumerable<string> SplitAndMergeUnique<T>(this IEnumerable<T> values, string separator)
        {
            return values.SelectMany(v => (v?.ToString() ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                .Distinct();
        }
    }
}
