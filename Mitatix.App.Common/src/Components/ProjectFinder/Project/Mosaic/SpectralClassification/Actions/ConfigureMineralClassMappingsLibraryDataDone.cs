/*
 * Reports that a configure run for this filter found the retriever already configured for the
 * selected multi-SOM group, so no new configuration was done. It carries the project id, borehole
 * id and filter that the run was started with.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class ConfigureMineralClassMappingsLibraryDataDone : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// This tag goes to the base message and differs from the tags of the Started, Success and
        /// Failure outcomes.
        /// </summary>
        public const string Type = "ConfigureMineralClassMappingsLibraryDataDone";

        public ConfigureMineralClassMappingsLibraryDataDone(string projectId, string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            SpectralClassificationFilter = filter;
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public SpectralClassificationFilter SpectralClassificationFilter { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
