/*
 * A single test of whether a depth report meets one requirement.
 */
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public interface IReportRequirement
    {
        bool IsMet(DefaultDepthReport depthReport);
    }
}
