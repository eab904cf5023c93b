/*
 * Message with no payload beyond a project id and a borehole id, exposed through IProjectSpecific
 * and IBoreholeSpecific; the Type string repeats the class name exactly.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SelecteMineralFilterIfEditableMineralIsCreatedAndSelectedMineralIsNull : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = @"SelecteMineralFilterIfEditableMineralIsCreatedAndSelectedMineralIsNull";

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public SelecteMineralFilterIfEditableMineralIsCreatedAndSelectedMineralIsNull(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

    }
}
