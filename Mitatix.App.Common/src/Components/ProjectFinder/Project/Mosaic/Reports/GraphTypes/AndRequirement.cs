/*
 * Combines requirements with logical AND: a null report never meets it, otherwise every inner
 * requirement must be met, and an empty list counts as met.
 */
using System.Linq;

using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class AndRequirement : IReportRequirement
    {
        private readonly IReportRequirement[] requirements;

        public AndRequirement(params IReportRequirement[] requirements)
        {
            this.requirements = requirements;
        }

        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return requirements.All(r => r.IsMet(depthReport));
        }
    }
}
