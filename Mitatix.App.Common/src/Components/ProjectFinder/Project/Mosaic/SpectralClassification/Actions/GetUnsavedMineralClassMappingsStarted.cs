/*
 * Announces that computing the unsaved mineral class mappings of one borehole in a project has
 * started. It carries the project and borehole ids that the matching success or failure message
 * repeats. This lets handlers match the messages by borehole and by project.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class GetUnsavedMineralClassMappingsStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        public new const string Type = "GetUnsavedMineralClassMappingsStarted";

        public SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>> UnsavedMineralClassMapping { get; }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public GetUnsavedMineralClassMappingsStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }
}
