/*
 * Builds a read-only display copy of a grouped interval setting, taking its values once in the
 * constructor and formatting them into one summary line for a list.
 */
using System.Globalization;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class GroupedReportIntervalSettingDisplay
    {
        public GroupedReportIntervalSetting Original { get; }

        public string Name { get; }

        public string Description { get; }

        public int BoreholeCount { get; }

        public double? Interval { get; }

        public GroupedReportIntervalSettingDisplay(GroupedReportIntervalSetting original)
        {
            Original = original;
            Name = original.Name;
            Description = original.Description;
            // A missing id list counts as zero boreholes.
            BoreholeCount = original.BoreholeIds?.Count ?? 0;
            Interval = original.Interval;
        }
        
        public string DisplayText
        {
            get
            {
                // For example, Name "North", Interval 2.5 and 3 ids give "North (2.5m, 3
                // boreholes)". A null interval shows "Variable". The invariant culture keeps the
                // decimal point the same in every locale.
                var intervalDisplay = Interval.HasValue ? $"{Interval.Value.ToString(CultureInfo.InvariantCulture)}m" : "Variable";
                var boreholeDisplay = BoreholeCount == 1 ? $"1 borehole" : $"{BoreholeCount} boreholes";
                return $"{Name} ({intervalDisplay}, {boreholeDisplay})";
            }
        }
    }
}
