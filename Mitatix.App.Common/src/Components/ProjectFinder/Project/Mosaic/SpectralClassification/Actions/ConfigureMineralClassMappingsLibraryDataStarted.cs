/*
 * Sent by the configure action only after its null-filter, no-box and busy checks have passed,
 * just before the background work starts. For the same filter it is followed by exactly one
 * Success, Done or Failure, and it carries the same project id, borehole id and filter.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class ConfigureMineralClassMappingsLibraryDataStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ConfigureMineralClassMappingsLibraryDataStarted";

        public ConfigureMineralClassMappingsLibraryDataStarted(string projectId, string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SpectralClassificationFilter = filter;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public SpectralClassificationFilter SpectralClassificationFilter { get; }
    }
}
