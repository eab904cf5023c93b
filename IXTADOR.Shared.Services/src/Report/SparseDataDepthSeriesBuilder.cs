/*
 * Builds one DepthSeries for sparse data by routing point rows to a nested points builder and chip
 * rows to a nested chips builder, both writing into the same series. For points, gaps wider than
 * the expected spacing are bracketed by missing-value markers, and the first point after a gap is
 * padded down by a thickness of 0.7 percent of the minY–maxY span so it stays visible.
 * OverrideDepthDifference pushes the spacing to both nested builders and cuts the thickness to a
 * third of the spacing when it would otherwise be larger. Chip rows are added without gap
 * handling.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.Containers;

namespace IXTADOR.Shared.Services.Report
{
    public class SparseDataDepthSeriesBuilder : ISeriesBuilder
    {
        private const double NotSet = 0;
        private const double AdjustFactorForSmallDepthChanges = 1.1;
        private readonly double _missingDepthValue;
        private readonly DepthSeries _mineralSeries;
        private double _thickness;
        private double _depthDifference;
        private readonly SparseDataDepthSeriesBuilderForPoints pointBuilder;
        private readonly SparseDataDepthSeriesBuilderForChips chipBuilder;

        public SparseDataDepthSeriesBuilder(string seriesName, bool zeroIsNull, double minY, double maxY, double missingDepthValue = -9999)
        {
            _missingDepthValue = missingDepthValue;
            _mineralSeries = new DepthSeries(seriesName, zeroIsNull, missingDepthValue);
            // Example: minY 0 and maxY 1000 give 1000 × 7 / 1000 = 7 depth units.
            _thickness = (maxY - minY) * 7/1000;
            // The initializers copy the thickness into the nested builders' public fields;
            // afterwards they see changes only when OverrideDepthDifference writes them again.
            pointBuilder = new SparseDataDepthSeriesBuilderForPoints(_mineralSeries, _missingDepthValue) {_thickness = this._thickness};
            chipBuilder = new SparseDataDepthSeriesBuilderForChips(_mineralSeries, _missingDepthValue) {_thickness = this._thickness};
        }

        public void OverrideDepthDifference(double depthDifference)
        {
            _depthDifference = depthDifference + 0.000001;
            _depthDifference *= AdjustFactorForSmallDepthChanges;
            
            pointBuilder._depthDifference = _depthDifference;
            chipBuilder._depthDifference = _depthDifference;

            // Example: with thickness 7 and a spacing of about 1.1, 1.1 < 21, so the thickness
            // becomes about 0.367 here and in both nested builders.
            if (_depthDifference < 3*_thickness)
            {
                _thickness = _depthDifference/3;

                pointBuilder._thickness = _thickness;
                chipBuilder._thickness = _thickness;
            }
               
        }

        /// <summary>
        /// Returns the shared series without calling DepthSeries.Build.
        /// </summary>
        public DepthSeries Build()
        {
            return _mineralSeries;
        }

        public void AddRow(double depth, double value)
        {
            pointBuilder.AddRow(depth, value);
        }

        public void AddChipRow(double depth, double value, double? fromDepth, double? toDepth)
        {
            chipBuilder.AddChipRow(depth, value, fromDepth, toDepth);
        }

        /// <summary>
        /// Keeps the previous point and a count of rows since the last gap, and writes into the
        /// series it shares with the outer builder.
        /// </summary>
        class SparseDataDepthSeriesBuilderForPoints
        {
            private readonly DepthSeries _mineralSeries;
            private double _missingDepthValue;

            public double _thickness;
            public double _depthDifference;

            /// <summary>
            /// Null until the first row; after that it holds the previous row's depth and value.
            /// </summary>
            private KeyValuePair<double, double>? _previousDepth = null;
            /// <summary>
            /// The first row returns before this is incremented, and each gap resets it to 0 before
            /// the increment, so the row right after a gap leaves it at 1.
            /// </summary>
            private int _entriesAfterDepthGap = 0;
            private int _entriesAfterChipGap = 0;

            public SparseDataDepthSeriesBuilderForPoints(DepthSeries mineralSeries, double missingDepthValue = -9999)
            {
                _mineralSeries = mineralSeries;
                _missingDepthValue = missingDepthValue;
            }

            public void AddRow(double depth, double value)
            {
                AddMisingDepthEntries(depth, value);
                _mineralSeries.Add(depth, value);
            }
            private void AddMisingDepthEntries(double depth, double value)
            {
                if (_previousDepth == null)
                {
                    _previousDepth = new KeyValuePair<double, double>(depth, value);
                    return;
                }
                if (_depthDifference.IsEqual(NotSet))
                {
                    // Used only when no override has been applied: the spacing is the first gap
                    // plus 0.000001, widened by 10 percent.
                    _depthDifference = depth - _previousDepth.Value.Key + 0.000001;
                    _depthDifference *= AdjustFactorForSmallDepthChanges;
                }
                if (depth - _previousDepth.Value.Key > _depthDifference)
                {
                    /*
                     * 1) Special case when there is only one entry after a depth gap.
                     * 1.1) In this case the point present at the previous point cant be incremented in thickness.
                     * 1.2) Hence we add a point equal to depth difference + thickness to the previous point, so that it can stand out.
                     */
                    double newDepth;
                    if (_entriesAfterDepthGap == 1)
                    {
                        // Example: a previous point at 20 with value 3 and a thickness of 0.5 adds
                        // (20.5, 3), then a missing marker at 20.500001.
                        newDepth = _previousDepth.Value.Key + _thickness;
                        _mineralSeries.Add(newDepth, _previousDepth.Value.Value);
                        _mineralSeries.Add(newDepth + 0.000001, _missingDepthValue);
                    }
                    else
                    {
                        newDepth = _previousDepth.Value.Key;
                        _mineralSeries.Add(newDepth + 0.000001, _missingDepthValue);
                    }

                    // The row after a gap also starts one thickness early. With depth 30 and
                    // thickness 0.5 this adds a missing marker at 29.499999 and (29.5, value), and
                    // AddRow then adds (30, value).
                    var newDepth2 = depth - _thickness;
                    _mineralSeries.Add(newDepth2 - 0.000001, _missingDepthValue);

                    _mineralSeries.Add(newDepth2, value);
                    _entriesAfterDepthGap = 0;
                }
                _entriesAfterDepthGap++;

                // Continues only on the second row after a gap. Requiring more than three points
                // skips the third row of the series, whose count reaches 2 without any gap padding
                // having been added.
                if (_entriesAfterDepthGap != 2 || _mineralSeries.TotalDataPoints <= 3) 
                {
                    _previousDepth = new KeyValuePair<double, double>(depth, value);
                    return;
                }
                // The previous row's point is last, preceded by the padding the gap branch added
                // (a missing marker and the value at depth − thickness). Both are removed, and a
                // missing marker is placed just below the previous depth instead, since that row
                // now has a neighbour and needs no padding.
                _mineralSeries.RemoveAt(_mineralSeries.TotalDataPoints - 2);
                _mineralSeries.RemoveAt(_mineralSeries.TotalDataPoints - 2);
                _mineralSeries.Insert(_mineralSeries.TotalDataPoints - 1, _previousDepth.Value.Key - 0.000001, _missingDepthValue);
                            
                //Store the current depth for checks.
                _previousDepth = new KeyValuePair<double, double>(depth, value);
            }
        }

        class SparseDataDepthSeriesBuilderForChips
        {
            private readonly DepthSeries _mineralSeries;
            private double _missingDepthValue;

            public double _thickness;
            public double _depthDifference;

            private int _entriesAfterDepthGap = 0;
            private RangeReportPoint? _previousChip = null;
            private int _entriesAfterChipGap = 0;
            
            public SparseDataDepthSeriesBuilderForChips(DepthSeries mineralSeries, double missingDepthValue = -9999)
            {
                _mineralSeries = mineralSeries;
                _missingDepthValue = missingDepthValue;
            }

            /// <summary>
            /// Passes the chip straight to the shared series with no gap markers.
            /// </summary>
            public void AddChipRow(double depth, double value, double? fromDepth, double? toDepth)
            {
                _mineralSeries.AddChipToSeries(depth, value, fromDepth, toDepth);                
            }
        }       
    }
}
