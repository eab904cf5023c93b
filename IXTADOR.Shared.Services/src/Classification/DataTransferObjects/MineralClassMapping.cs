using System;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    /// <summary>
    /// Container class to hold a Mineral or Class as part of a ClassificationMapping
    /// </summary>
    public class MineralClassMapping
    {
        public string Title { get; set; }

        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        public string Description { get; set; }
        public string ShortCode { get; set; }

        /// <summary>
        /// Several class numbers may map to one mineral or class entry.
        /// </summary>
        public int[] ClassNumber { get; set; }
    }

    ///<summary>Extensions used to determine if a Mineral is a class. Used to populate respective lists in UI.</summary>
    public static class MineralClassMappingExtension
    {
        /// <summary>
        /// Case-insensitive and anchored: the whole title must be "class" followed only by digits,
        /// e.g. "class7" but not "class7a".
        /// </summary>
        private static Regex _isClassMatcher = new Regex(@"^class\d+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Determines if the underlying <see cref="MineralClassMapping"/> is a Class.
        /// </summary>
        /// <param name="mineral">The <see cref="MineralClassMapping"/> to determine if is a Class or not.</param>
        /// <returns>True if it starts with "class" and ends with a number, False otherwise.</returns>
        public static bool IsClass(this MineralClassMapping mineral)
        {
            // Spaces are removed first, so "Class 12" and "CLASS12" both count as classes. A null
            // Title throws here.
            return _isClassMatcher.Match(mineral.Title.Replace(" ","")).Success;
        }
    }
}
