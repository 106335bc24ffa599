// Stand-in for the maker's extension methods on strings and collections (MideRel.Extensions), written
// from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideRel.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static int GetIndexOf<T>(this List<T> list, T item)
        {
            return list.IndexOf(item);
        }

        /// <summary>The last item, or the default value when the list is empty.</summary>
        public static T GetLast<T>(this List<T> list)
        {
            return list.Count == 0 ? default(T) : list[list.Count - 1];
        }

        /// <summary>The pair at the given position, in the dictionary's enumeration order.</summary>
        public static KeyValuePair<TKey, TValue> GetElementAt<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, int index)
        {
            return dictionary.ElementAt(index);
        }

        /// <summary>The value stored under the key, or the default value (null for classes) when there is none.</summary>
        public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            Array.ForEach(array, action);
        }
    }
}
