/*
 * Numbers each report setting from 0 to 13 with no gaps, pairing each with a Display Name for
 * labels and a Description.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// Identifies which setting a report entry configures. The values are explicit, so the order of
    /// members can change but the numbers must not.
    /// </summary>
    public enum ReportSettingType
    {
        /// <summary>
        /// Legend is 0 and therefore the default value, so an unset ReportSettingType field means
        /// Legend.
        /// </summary>
        [Display(Name = "Legend", Description = "Report setting for legend")]
        Legend = 0,

        [Display(Name = "Fill", Description = "Report setting for fill")]
        Fill = 1,

        [Display(Name = "Normalize", Description = "Report setting for normalization")]
        Normalize = 2,

        /// <summary>
        /// The member is spelled Colors while its label says Colours, so parsing the label text
        /// into the enum does not match; RangeColorBar at 6 has the same split.
        /// </summary>
        [Display(Name = "Override Graph Colours", Description = "Report setting for overriding graph colours")]
        OverrideGraphColors = 3,

        [Display(Name = "Statistics", Description = "Report setting for statistics")]
        Statistics = 4,

        [Display(Name = "Range Lines", Description = "Report setting for range lines")]
        RangeLines = 5,

        [Display(Name = "Range Colour Bar", Description = "Report setting for range colour bar")]
        RangeColorBar = 6,

        /// <summary>
        /// This Heatmap setting, 7, is a different value in a different enum from
        /// ReportDisplayType.Heatmap, 9, and carries no Obsolete attribute.
        /// </summary>
        [Display(Name = "Heatmap", Description = "Report setting for heatmap")]
        Heatmap = 7,

        [Display(Name = "Bubble Size", Description = "Report setting for bubble size")]
        BubbleSize = 8,

        [Display(Name = "Grid", Description = "Report setting for grid")]
        Grid = 9,

        [Display(Name = "Stacked", Description = "Report setting for stacking")]
        Stacked = 10,

        /// <summary>
        /// The Y1 and Y2 common scale settings are separate values, 11 and 12, so each axis has its
        /// own setting entry.
        /// </summary>
        [Display(Name = "Single Y1 Common Scale", Description = "Report setting for a common scale on the first Y axis")]
        SingleY1CommonScale = 11,

        [Display(Name = "Single Y2 Common Scale", Description = "Report setting for a common scale on the second Y axis")]
        SingleY2CommonScale = 12,

        [Display(Name = "Equalize", Description = "Report setting for equalization")]
        Equalize = 13
    }
}
