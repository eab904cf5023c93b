/*
 * Marks the start of a selected-series change for one project. Run dispatches it before
 * enumerating the series, ahead of the matching success or failure message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SelectedSeriesChangedActionStarted : Message, IProjectSpecific
    {
        public const string Type = "SelectedSeriesChangedActionStarted";

        public SelectedSeriesChangedActionStarted(string projectId) : base(Type)
        {
            this.ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
