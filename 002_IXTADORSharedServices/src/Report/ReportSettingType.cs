using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// Identifies which setting a report entry configures. The values are explicit, so the order of
    /// members can change but the numbers must not.
    /// </summary>
    public enum ReportSettingType
    {
        [Display(Name = "Legend", Description = "Report setting for legend")]
        Legend = 0,

        [Display(Name = "Fill", Description = "Report setting for fill")]
        Fill = 1,

        [Display(Name = "Normalize", Description = "Report setting for normalization")]
        Normalize = 2,

        [Display(Name = "Override Graph Colours", Description = "Report setting for overriding graph colours")]
        OverrideGraphColors = 3,

        [Display(Name = "Statistics", Description = "Report setting for statistics")]
        Statistics = 4,

        [Display(Name = "Range Lines", Description = "Report setting for range lines")]
        RangeLines = 5,

        [Display(Name = "Range Colour Bar", Description = "Report setting for range colour bar")]
        RangeColorBar = 6,

        [Display(Name = "Heatmap", Description = "Report setting for heatmap")]
        Heatmap = 7,

        [Display(Name = "Bubble Size", Description = "Report setting for bubble size")]
        BubbleSize = 8
    }
}
