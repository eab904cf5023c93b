/*
 * Reports that the library retriever was configured in this run for the filter's multi-SOM group
 * and that the class HasData flags were then refreshed. It is sent only on that path; a reused
 * configuration sends Done instead.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class ConfigureMineralClassMappingsLibraryDataSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ConfigureMineralClassMappingsLibraryDataSuccess";

        public ConfigureMineralClassMappingsLibraryDataSuccess(string projectId, string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            SpectralClassificationFilter = filter;
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public SpectralClassificationFilter SpectralClassificationFilter { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }
    }
}
