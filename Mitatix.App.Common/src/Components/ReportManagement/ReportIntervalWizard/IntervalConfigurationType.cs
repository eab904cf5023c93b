/*
 * Where an interval configuration can come from, including private variants of imported report and
 * lithology sources.
 */
namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public enum IntervalConfigurationType
    {
        StaticInterval,
        ImportedReport,
        Lithology,
        PrivateImportedReport,
        PrivateLithology,
        Default,
        CustomInterval
    }
}
