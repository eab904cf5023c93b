/*
 * Fills a DepthSeries from rows arriving with increasing depth and, where the gap from the
 * previous row exceeds the expected spacing, adds missing-value entries just inside that gap so
 * the series shows a break. The spacing comes from the first two rows unless
 * OverrideDepthDifference sets it first, and in both cases it is widened by 10 percent. Chip rows
 * follow the same pattern using from/to ranges, adding one missing-value chip that spans the gap
 * between the previous chip's end and the new chip's start.
 */
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.Containers;

namespace IXTADOR.Shared.Services.Report
{
    public class IncludeMissingDepthSeriesBuilder : ISeriesBuilder
    {
        private readonly double _missingDepthValue;
        /// <summary>
        /// Zero doubles as the unset marker, so a first row at depth 0 leaves _previousDepth unset
        /// and the next row is treated as the first.
        /// </summary>
        private const double NotSet = 0;
        private const double AdjustFactorForSmallDepthChanges = 1.1;
        private readonly DepthSeries _mineralSeries;
        private double _previousDepth;
        private double _depthDifference;
        private RangeReportPoint? _previousChip;
        private double _chipDifference;


        public IncludeMissingDepthSeriesBuilder(string seriesName, bool zeroIsNull, double missingDepthValue = DepthSeries.DefaultNullSeriesValueIndicator)
        {
            _missingDepthValue = missingDepthValue;
            _mineralSeries = new DepthSeries(seriesName, zeroIsNull, missingDepthValue);
        }

        public void AddRow(double depth, double value)
        {
            AddMisingDepthEntries(depth);
            _mineralSeries.Add(depth, value);
        }

        public void AddChipRow(double depth, double value, double? fromDepth, double? toDepth)
        {
            // fromDepth and toDepth must have values here, since .Value throws
            // InvalidOperationException on null.
            AddMisingChipEntries(fromDepth.Value, toDepth.Value);
            _mineralSeries.AddChipToSeries(depth, value, fromDepth, toDepth);
        }
        
        public void OverrideDepthDifference(double depthDifference)
        {
            // Example: an override of 1.0 gives (1.0 + 0.000001) × 1.1 ≈ 1.1, so only gaps wider
            // than about 1.1 get missing entries; because the value is no longer zero, the
            // first-gap calculation below is skipped.
            _depthDifference = depthDifference + 0.000001;
            _depthDifference *= AdjustFactorForSmallDepthChanges;
        }

        private void AddMisingDepthEntries(double depth)
        {
            if (_previousDepth.IsEqual(NotSet))
            {
                _previousDepth = depth;
                return;
            }
            if (_depthDifference.IsEqual(NotSet))
            {
                // The first gap sets the spacing; depths 10 then 10.5 give (0.5 + 0.000001) × 1.1
                // ≈ 0.55.
                _depthDifference = depth - _previousDepth + 0.000001;
                _depthDifference *= AdjustFactorForSmallDepthChanges;
            }
            // Example: with spacing 0.55, a previous depth of 11 and a new depth of 12, the gap of
            // 1 is too wide, so missing entries go at 11.000001 and 11.999999.
            if (depth - _previousDepth > _depthDifference)
            {
                _mineralSeries.Add(_previousDepth + 0.000001, _missingDepthValue);
                _mineralSeries.Add(depth - 0.000001, _missingDepthValue);
            }
            _previousDepth = depth;
        }

        private void AddMisingChipEntries(double fromDepth, double toDepth)
        {
            var centerChip = (fromDepth + toDepth) / 2;

            if (!_previousChip.HasValue)
            {
                _previousChip = new RangeReportPoint(centerChip, _missingDepthValue, fromDepth, toDepth);
                return;
            }

            if (_chipDifference.IsEqual(NotSet))
            {
                // Chips that touch or overlap the previous one leave only the minimum 0.000004 ×
                // 1.1, so any later real gap between chips gets filled.
                if (fromDepth > _previousChip.Value.ToDepth.Value)
                    _chipDifference = fromDepth - _previousChip.Value.ToDepth.Value + 0.000004;
                else
                    _chipDifference = 0.000004;

                _chipDifference *= AdjustFactorForSmallDepthChanges;
            }

            if (fromDepth - _previousChip.Value.ToDepth.Value > _chipDifference)
            {
                // The filler chip runs from just past the previous chip's end to just before this
                // chip's start, centred between those two bounds.
                var center = (_previousChip.Value.ToDepth.Value + 0.000001 + (fromDepth - 0.000001)) / 2;
                _mineralSeries.AddChipToSeries(center, _missingDepthValue, _previousChip.Value.ToDepth.Value + 0.000001, fromDepth - 0.000001);
            }
            
            _previousChip = new RangeReportPoint(centerChip, _missingDepthValue, fromDepth, toDepth);
        }

        public DepthSeries Build()
        {
            return _mineralSeries;
        }
    }
}
