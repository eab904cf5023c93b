/*
 * Selects which segment report is shown, with None as zero; Display attributes give each report
 * its description.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report.SegmentReport
{
    public enum SegmentReportDisplayType
    {
        None = 0,
        [Display(Description = "The Core Loss/Gain Report")]
        CoreLossGain = 1,
        [Display(Description = "The Z-Score Report")]
        ZScore = 2,
    }
}
