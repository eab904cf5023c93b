/*
 * Describes a numeric From–To interval with an exclusion flag, plus helpers that test whether a
 * value falls inside an interval and whether one interval encloses another.
 */
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportRange
    {
        public ReportRange()
        {
        }

        public ReportRange(double @from, double to)
        {
            From = from;
            To = to;
        }

        public double From { get; set; }
        public double To { get; set; }

        public bool IsExcluded { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of serialized JSON. Example: From 2.5 and To 7 give 4.5, and
        /// the result is negative when From exceeds To.
        /// </summary>
        [JsonIgnore]
        public double Diff => To - From;

        public override int GetHashCode()
        {
            return ((unchecked(17 * 23) + From.GetHashCode()) * 23 + To.GetHashCode()) * 23 + IsExcluded.GetHashCode();
        }
    }

    public static class ReportRangeExtensions
    {
        public static bool IsInRange(this ReportRange range, double value)
        {
            // Both ends count as inside, so 5 and 10 are in [5, 10].
            return (value >= range.From) && (value <= range.To);
        }

        public static bool IsOutsideRange(this ReportRange a, ReportRange b)
        {
            if (a == null)
            {
                return false;
            }

            if (b == null)
            {
                return false;
            }

            // True when a encloses b, ends included: [0, 10] against [2, 8] gives true. A null on
            // either side gives false.
            return a.From <= b.From && a.To >= b.To;
        }
    }
}
