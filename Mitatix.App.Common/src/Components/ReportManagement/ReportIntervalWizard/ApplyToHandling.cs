/*
 * Whether an interval applies to every system report or only to chosen ones.
 */
namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public enum ApplyToHandling
    {
        AllSystemReports,
        SpecificSystemReports
    }
}
