/*
 * Combines requirements with logical OR: a null report is never met and no inner requirement is
 * asked, and an empty list is never met.
 */
using System.Linq;

using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class OrRequirement : IReportRequirement
    {
        private readonly IReportRequirement[] requirements;

        public OrRequirement(params IReportRequirement[] requirements)
        {
            this.requirements = requirements;
        }

        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return requirements.Any(r => r.IsMet(depthReport));
        }
    }
}
