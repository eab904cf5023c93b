/*
 * Combines a depth report's visible series with those of its linked report, either to count them
 * or to rank them into fixed slots. GetOrdinalSeries builds one list with the report's first
 * selected series at the front, then the report's other series, then the linked report's series.
 * It copies the first ten entries of that list into the named slots of an OrdinalSeries. AllSeries
 * reads the filled slots back in slot order, so consumers can walk the ranking without checking
 * each slot.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.Report;

namespace IXTADOR.Shared.Services.Report
{
    public static class DefaultDepthReportExtensions
    {
        public static int VisibleSeriesCount(this DefaultDepthReport depthReport)
        {
            // A null report, linked report or series sequence counts as zero at every step.
            return (depthReport?.VisibleSeries?.Count() ?? 0) + (depthReport?.LinkedReport?.VisibleSeries?.Count() ?? 0);
        }

        public static OrdinalSeries GetOrdinalSeries(this DefaultDepthReport depthReport)
        {
            var series = depthReport.VisibleSeries?.ToList() ?? new List<DepthSeries>();
            var linkedSeries = depthReport.LinkedReport?.VisibleSeries?.ToList() ?? new List<DepthSeries>();

            // When neither side has a visible series, this returns null rather than an empty
            // OrdinalSeries, so callers must check for null.
            if (series.Count + linkedSeries.Count < 1)
            {
                return null;
            }

            var ordinalSeries = new OrdinalSeries();

            var combinedSeries = new List<DepthSeries>();
            var selectedSeries = series.Where(x => x.IsSelected).ToList();

            // Example: own series [A, B (selected), C] and linked [L] give B, A, C, L. Series
            // equal to the first selected one follow it, with the first equal match skipped, and
            // then come unselected unequal ones. Any further selected series that are unequal to
            // the first are left out.
            if (selectedSeries.Any())
            {
                combinedSeries.Add(selectedSeries[0]);
                combinedSeries.AddRange(series.Where(x => x.Equals(selectedSeries[0])).Skip(1));
                combinedSeries.AddRange(series.Where(x => !x.IsSelected && !x.Equals(selectedSeries[0])));
            }
            else
            {
                combinedSeries.AddRange(series);
            }

            // Linked series always come after all of the report's own series, so they lead only
            // when the report has none.
            combinedSeries.AddRange(linkedSeries);

            // Slots are filled in order up to the tenth entry. Later entries get no slot, and
            // slots beyond the list length stay null.
            if (combinedSeries.Count > 0)
            {
                ordinalSeries.Primary = combinedSeries[0];
            }

            if (combinedSeries.Count > 1)
            {
                ordinalSeries.Secondary = combinedSeries[1];
            }

            if (combinedSeries.Count > 2)
            {
                ordinalSeries.Tertiary = combinedSeries[2];
            }

            if (combinedSeries.Count > 3)
            {
                ordinalSeries.Quaternary = combinedSeries[3];
            }

            if (combinedSeries.Count > 4)
            {
                ordinalSeries.Quinary = combinedSeries[4];
            }

            if (combinedSeries.Count > 5)
            {
                ordinalSeries.Senary = combinedSeries[5];
            }

            if (combinedSeries.Count > 6)
            {
                ordinalSeries.Septenary = combinedSeries[6];
            }

            if (combinedSeries.Count > 7)
            {
                ordinalSeries.Octonary = combinedSeries[7];
            }

            if (combinedSeries.Count > 8)
            {
                ordinalSeries.Nonary = combinedSeries[8];
            }

            if (combinedSeries.Count > 9)
            {
                ordinalSeries.Denary = combinedSeries[9];
            }

            return ordinalSeries;
        }
    }

    public class OrdinalSeries
    {
        public DepthSeries Primary { get; set; }

        public DepthSeries Secondary { get; set; }

        public DepthSeries Tertiary { get; set; }

        public DepthSeries Quaternary { get; set; }

        public DepthSeries Quinary { get; set; }

        public DepthSeries Senary { get; set; }

        public DepthSeries Septenary { get; set; }

        public DepthSeries Octonary { get; set; }

        public DepthSeries Nonary { get; set; }

        public DepthSeries Denary { get; set; }

        /// <summary>
        /// The iterator re-reads the slot properties on each enumeration and skips null slots, so
        /// setting a middle slot to null closes up the gap.
        /// </summary>
        public IEnumerable<DepthSeries> AllSeries
        {
            get
            {
                if (Primary != null)
                {
                    yield return Primary;
                }
                if (Secondary != null)
                {
                    yield return Secondary;
                }
                if (Tertiary != null)
                {
                    yield return Tertiary;
                }
                if (Quaternary != null)
                {
                    yield return Quaternary;
                }
                if (Quinary != null)
                {
                    yield return Quinary;
                }
                if (Senary != null)
                {
                    yield return Senary;
                }
                if (Septenary != null)
                {
                    yield return Septenary;
                }
                if (Octonary != null)
                {
                    yield return Octonary;
                }
                if (Nonary != null)
                {
                    yield return Nonary;
                }
                if (Denary != null)
                {
                    yield return Denary;
                }
            }
        }
    }
}
