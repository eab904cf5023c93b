/*
 * For each key, picks out the line-number/value pairs whose Value appears more than once in that
 * key's array, and keeps the keys in a new dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.Files.DataStructures;

public static class LineNumberValuePairExtensions
{
    // Returns dictionary of key -> LineNumberValuePair[] where each group+value occurs > 1
    // Returns only duplicate pairs per key
    public static Dictionary<string, LineNumberValuePair[]> GetDuplicates(this Dictionary<string, LineNumberValuePair[]> source)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));

        Dictionary<string, LineNumberValuePair[]> results = [];

        foreach (var kv in source)
        {
            LineNumberValuePair[] dups = kv.Value
                .GroupBy(x => x.Value)
                .Where(g => g.Count() > 1)
                .SelectMany(g => g)
                .ToArray();

            // Keys with no repeats are left out, so an empty result means there are no duplicates
            // anywhere.
            if (dups.Length > 0)
                results[kv.Key] = dups;
        }

        return results;
    }
}
