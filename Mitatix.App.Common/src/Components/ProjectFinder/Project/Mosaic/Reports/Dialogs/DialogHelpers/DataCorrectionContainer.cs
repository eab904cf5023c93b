/*
 * Prepares a depth series for value lookups by depth. It smooths the series' values with the given
 * averaging method, or uses them unsmoothed when no method is given. It then derives a sampling
 * interval and an ignore distance from the result. Lookups keep a running search position between
 * calls, which Reset returns to the start.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.General.DataCorrection;

using Resampling = Mitatix.App.Common.General.DataCorrection.Resampling;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.DialogHelpers
{
    public class DataCorrectionContainer
    {
        private int _searchIndex;
        public DataCorrectionContainer(DepthSeries DepthSeries, IAverageMethod averageMethod)
        {
            DepthSeries.CalculateAbsoluteRange();
            // Gaps appear as NaN; when the method is null or returns null, the raw values are
            // copied into a new list instead.
            SmoothedValues = averageMethod?.Average(DepthSeries.ItemsGapsAsNaN) ?? DepthSeries.ItemsGapsAsNaN.ToList();
            Interval = StatisticalAnalysis.GetInterval(SmoothedValues);
            // Three quarters of the interval, so an interval of 0.2 gives an ignore distance of
            // 0.15.
            IgnoreDistance = Interval * 0.75;

        }

        public void Reset()
        {
            _searchIndex = 0;
        }

        public double IgnoreDistance { get; internal set; }
        public double Interval { get; internal set; }
        public List<KeyValuePair<double, double>> SmoothedValues { get; internal set; }

        internal double FindClosestYValueForX(double depth, double errorMargin)
        {
            // The current search index goes in and the updated one is written back, so each call
            // carries the position forward until Reset.
            var ret =  Resampling.FindClosestYValueForX(SmoothedValues, depth, _searchIndex, out _searchIndex, errorMargin, IgnoreDistance);
            return ret;
        }
    }
}
