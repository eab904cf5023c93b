/*
 * Compares two dictionaries entry by entry, and makes a shallow copy of a dictionary.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.Extensions;

public static class DictionaryExtensions
{
    public static bool AreEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
    {
        if (first == null && second == null) return true;
        if (first == null || second == null) return false;
        // Equal counts plus every key of first being found in second means the key sets match, so
        // a single pass over first is enough.
        if (first.Count != second.Count) return false;

        foreach (var pair in first)
        {
            if (!second.TryGetValue(pair.Key, out var secondValue))
                return false;

            // object.Equals treats two nulls as equal and otherwise uses the value's own Equals.
            if (!Equals(pair.Value, secondValue))
                return false;
        }

        return true;
    }

    public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(this IDictionary<TKey, TValue> original)
    {
        // The copy uses the default key comparer, not the one the original used.
        return new Dictionary<TKey, TValue>(original);
    }
}
