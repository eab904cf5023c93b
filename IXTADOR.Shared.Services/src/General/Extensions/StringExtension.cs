/*
 * Provides string helpers for casing, substring checks and "class" name normalizing, plus fuzzy
 * lookup by Levenshtein distance. BestMatch and MatchesBelowThreshold lowercase the search text
 * and cut each selector string to the search length with AlignToTargetLength. They score it with
 * LevenshteinDistance against a limit that loosens for short search text. BestMatch keeps the
 * single closest item, and MatchesBelowThreshold returns every passing item, ranked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Extensions;

public static class StringExtension
{
    /// <summary>
    /// Matches a whole string of "class" followed by one or more digits, in any case;
    /// IsClassMineral strips spaces first, so "Class 12" passes but "class12a" does not.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex _isClassMatcher = new(@"^class\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    
    /// <summary>
    /// One scored candidate: NormalizedDistance is edit distance over search length, and
    /// ProcessedSearchString is the aligned window that was scored, not the search text.
    /// </summary>
    public class MatchResult<T>
    {
        public T Item { get; set; }
        public double NormalizedDistance { get; set; }
        public int SelectorLength { get; set; }
        public string ProcessedSearchString { get; set; }
    }
    
    /// <summary>
    /// Lowers only the first character with invariant rules, e.g. "MineralName" becomes
    /// "mineralName"; null and empty strings come back unchanged.
    /// </summary>
    public static string ToCamelCase(this string str)
    {
        // convert first character to lower case
        if (!string.IsNullOrEmpty(str) && str.Length > 1)
            return char.ToLowerInvariant(str[0]) + str.Substring(1);
        // convert whole string to lower case
        if (!string.IsNullOrEmpty(str) && str.Length == 1)
            return char.ToLowerInvariant(str[0]).ToString();

        return str;
    }
    
    /// <summary>
    /// Checks if string contains string using StringComparison method (Ordinal by default)
    /// </summary>
    /// <param name="source">String object instance</param>
    /// <param name="toCheck">Target String to check</param>
    /// <param name="comp">StringComparison Type</param>
    /// <returns></returns>
    public static bool Contains(this string source, string toCheck, StringComparison comp)
    {
        // An empty or null toCheck gives false; a null source makes the ?. expression null, and
        // null >= 0 is false.
        if (string.IsNullOrEmpty(toCheck))
            return false;
        return source?.IndexOf(toCheck, comp) >= 0;
    }

    public static bool IsClassMineral(this string str)
    {
        if (string.IsNullOrEmpty(str))
            return false;

        var str2 = str.Replace(" ", string.Empty);
        
        var match = _isClassMatcher.Match(str2);
            
        return match.Success;
    }
    
    /// <summary>
    /// Normalizes class names to four characters: "Class 12" drops "class" and trims to "12", is
    /// padded to "00000012", and "0012" is returned; other names pass through.
    /// </summary>
    public static string ClassNameReplacer(this string mineralName)
    {
        if (IsClassMineral(mineralName))
        {
            var str = System.Text.RegularExpressions.Regex.Replace(mineralName, "class", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
            var str1 = "000000" + str;
            return str1.Substring(str1.Length - 4);
        }
        
        return mineralName;
    }
    /// <summary>
    /// Counts the common prefix case-sensitively, stopping at the first mismatch, e.g. "granite"
    /// and "grain" give 3.
    /// </summary>
    public static int CountSameStartingCharacters(this string str1, string str2)
    {
        int count = 0;

        for (int i = 0; i < Math.Min(str1.Length, str2.Length); i++)
        {
            if (str1[i] == str2[i])
                count++;
            else
                break;
        }

        return count;
    }

    public static T? BestMatch<T>(
        this IEnumerable<T> collection, 
        string searchText, 
        Func<T, string> selector) where T : class
    {
        if (collection == null || !collection.Any() || string.IsNullOrWhiteSpace(searchText))
            return null;

        // Normalize search text to lowercase for case-insensitive comparison
        string lowerSearchText = searchText.ToLower();

        // Base threshold and dynamic adjustment
        double baseThreshold = 0.3; // Maximum allowable normalized distance
        // Short search text gets a looser limit: 3 characters give 1 - 0.36 = 0.64, 5 give 0.4,
        // and from 6 characters up the 0.3 floor applies.
        double dynamicThreshold = Math.Max(baseThreshold, 1 - lowerSearchText.Length * 0.12);

        // Calculate Levenshtein distances and pick the best match
        var bestMatch = collection
            .Select(item =>
            {
                // Align the selector string to match the length of searchText
                var itemString = AlignToTargetLength(selector(item).ToLower(), lowerSearchText, lowerSearchText.Length);
                // The selector string was cut to its best-fitting window first, so a search for
                // "rock" scores 0 against "granite rock".
                var lvDistance = LevenshteinDistance(itemString, lowerSearchText); // Compute distance
                // OrderBy is stable, so among equal distances the earliest item in the collection
                // wins.
                return new KeyValuePair<T, int>(item, lvDistance);
            })
            .OrderBy(x => x.Value) // Order by match quality
            .FirstOrDefault();

        // Check if the best match satisfies the dynamic threshold
        return bestMatch.Key != null && IsGoodMatch(bestMatch.Value, lowerSearchText.Length, dynamicThreshold)
            ? bestMatch.Key
            : null;
    }

    public static List<MatchResult<T>> MatchesBelowThreshold<T>(
        this IEnumerable<T> collection, 
        string searchText, 
        Func<T, string> selector) where T : class
    {
        if (collection == null || !collection.Any() || string.IsNullOrWhiteSpace(searchText))
            return new List<MatchResult<T>>();

        string lowerSearchText = searchText.ToLowerInvariant();

        double dynamicThreshold = Math.Max(0.3, 1 - lowerSearchText.Length * 0.12);

        return collection
            .Select(item =>
            {
                var itemString1 = AlignToTargetLength(selector(item).ToLowerInvariant(), lowerSearchText, lowerSearchText.Length);
                // Dividing by search length makes scores comparable, e.g. distance 1 on a
                // 5-character search is 0.2, within that length's 0.4 limit.
                var normalizedDistance = (double)LevenshteinDistance(itemString1, lowerSearchText) / lowerSearchText.Length;

                // SelectorLength is the unaligned length, so among equal distances shorter names
                // rank first.
                return new MatchResult<T>
                {
                    Item = item,
                    NormalizedDistance = normalizedDistance,
                    SelectorLength = selector(item).Length,
                    ProcessedSearchString = itemString1
                };
            })
            .Where(x => x.NormalizedDistance <= dynamicThreshold) // Apply threshold
            .OrderBy(x => x.NormalizedDistance) // Sort by distance 
            .ThenBy(x => x.SelectorLength) // Sort by length (ascending)
            .ToList();
    }

    /// <summary>
    /// Dynamic-programming edit distance with unit cost for insert, delete and substitute, e.g.
    /// "kitten" to "sitting" is 3.
    /// </summary>
    private static int LevenshteinDistance(string source, string target)
    {
        if (string.IsNullOrEmpty(source))
            return target?.Length ?? 0;
        if (string.IsNullOrEmpty(target))
            return source.Length;

        // Initialize dynamic programming table
        int[,] distanceMatrix = new int[source.Length + 1, target.Length + 1];

        // Initialize base cases for empty substrings
        for (int i = 0; i <= source.Length; i++)
            distanceMatrix[i, 0] = i;
        for (int j = 0; j <= target.Length; j++)
            distanceMatrix[0, j] = j;

        // Fill the distance matrix
        for (int i = 1; i <= source.Length; i++)
        {
            for (int j = 1; j <= target.Length; j++)
            {
                int cost = (source[i - 1] == target[j - 1]) ? 0 : 1;
                distanceMatrix[i, j] = Math.Min(
                    Math.Min(
                        distanceMatrix[i - 1, j] + 1,    // Deletion
                        distanceMatrix[i, j - 1] + 1),  // Insertion
                    distanceMatrix[i - 1, j - 1] + cost // Substitution
                );
            }
        }

        return distanceMatrix[source.Length, target.Length];
    }

    /// <summary>
    /// Returns strings no longer than length unchanged; otherwise scores every window of that
    /// length and keeps the first lowest one, e.g. "quartzite" for "quartz" tries "quartz",
    /// "uartzi", "artzit", "rtzite" and keeps "quartz".
    /// </summary>
    private static string AlignToTargetLength(string itemString, string searchText, int length)
    {
        if (itemString.Length <= length)
            return itemString;

        int bestDistance = int.MaxValue;
        // Always replaced on the first pass, since any distance beats int.MaxValue.
        string bestMatch = itemString.Substring(0, length);

        // Use a sliding window approach
        for (int i = 0; i <= itemString.Length - length; i++)
        {
            string window = itemString.Substring(i, length);
            int distance = LevenshteinDistance(window, searchText);

            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestMatch = window;
            }
        }

        return bestMatch;
    }
    
    /// <summary>
    /// Inclusive: distance 2 on length 5 gives 0.4, which passes a 0.4 threshold.
    /// </summary>
    private static bool IsGoodMatch(int distance, int length, double threshold)
    {
        return (double)distance / length <= threshold;
    }

    /// <summary>
    /// Counts differing positions over source's length; target must be at least as long as source
    /// or indexing throws.
    /// </summary>
    private static int HammingDistance(string source, string target)
    {
        int distance = 0;
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] != target[i])
                distance++;
        }
        return distance;
    }


}
