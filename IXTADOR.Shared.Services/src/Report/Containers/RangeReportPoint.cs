/*
 * A mutable value type for one ranged report sample: a value at a depth, optionally spanning
 * FromDepth to ToDepth.
 */
#region Using Directives


#endregion

namespace IXTADOR.Shared.Services.Report.Containers {
    /// <summary>
    /// Point representation for a given segment.
    /// </summary>
    public struct RangeReportPoint {
        public double Depth;
        public double Value;
        /// <summary>
        /// When a bound is null, the graph builders fall back to Depth.
        /// </summary>
        public double? FromDepth;
        public double? ToDepth;

        public RangeReportPoint(double depth, double value, double? fromDepth, double? toDepth) {
            Depth = depth;
            Value = value;
            FromDepth = fromDepth;
            ToDepth = toDepth;
        }

    }
}
