/*
 * A DepthSeries for segment reports that carries a segment display type and categorization
 * settings built from the series' UniqueId.
 */
#region Using Directives

using IXTADOR.Shared.Services.Report.Extensions;
using IXTADOR.Shared.Services.Report.Settings;

#endregion

namespace IXTADOR.Shared.Services.Report.SegmentReport {
    public class SegmentDepthSeries : DepthSeries {

        #region Constructors

        public SegmentDepthSeries(string name, SegmentReportDisplayType displayType)
            : base(name, true, -9999d) {
            // UniqueId is read here, after the base constructor has run.
            CategorizationSettings = new CategorizationSettings(UniqueId);
            DisplayType = displayType;
        }

        #endregion

        #region Properties

        public SegmentReportDisplayType DisplayType { get; set; }
        public CategorizationSettings CategorizationSettings { get; set; }
        #endregion
    }
}
