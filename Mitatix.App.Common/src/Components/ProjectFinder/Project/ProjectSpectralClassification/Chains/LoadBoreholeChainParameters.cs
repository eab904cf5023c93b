/*
 * Request passed to every handler of LoadBoreholeChain. It carries the project id and borehole id
 * that each handler uses to look up state.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    class LoadBoreholeChainParameters : IProjectSpecific, IBoreholeSpecific
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
    }
}
