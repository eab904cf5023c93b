/*
 * Sent after the fetch has passed its null, freshness and unsaved-edits checks and just before the
 * read model is called. It carries only the project id and the borehole id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchClassificationMappingsForBoreholeStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchClassificationMappingsForBoreholeStarted";

        public FetchClassificationMappingsForBoreholeStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
        public string ProjectId { get; }
    }
}
