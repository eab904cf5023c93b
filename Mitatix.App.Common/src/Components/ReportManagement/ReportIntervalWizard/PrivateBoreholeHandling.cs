/*
 * Whether the handling covers every borehole or only chosen ones.
 */
namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public enum PrivateBoreholeHandling
    {
        AllBoreholes,
        SpecificBoreholes
    }
}
