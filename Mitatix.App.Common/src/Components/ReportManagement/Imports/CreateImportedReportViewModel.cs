/*
 * Two choices for imported reports: what access a stored report gets, and whether a conflicting
 * report is overwritten or skipped.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    public enum StoredReportAccessOption
    {
        Default,
        Private,
        Shared
    }

    public enum ConflictResolutionOption
    {
        Overwrite,
        Skip
    }
}
