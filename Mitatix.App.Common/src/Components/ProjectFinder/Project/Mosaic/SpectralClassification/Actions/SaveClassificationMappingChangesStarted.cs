/*
 * Message dispatched by SaveClassificationMappingChanges once it has found edits to save, before
 * it builds or writes the mappings. It identifies the project and borehole concerned.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class SaveClassificationMappingChangesStarted : Message, IBoreholeSpecific
    {
        public SaveClassificationMappingChangesStarted(string projectId, string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }
        public const string Type = nameof(SaveClassificationMappingChangesStarted);
        public string BoreholeId { get; }
        public string ProjectId { get; }
    }
}
