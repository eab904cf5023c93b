/*
 * Carries the materialised list of selected hyperspectral series for one project. Run dispatches
 * it after enumeration succeeds, and both values are set once in the constructor.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SelectedSeriesChangedActionSuccess : Message, IProjectSpecific
    {
        public const string Type = "SelectedSeriesChangedActionSuccess";

        public string ProjectId { get; }

        public List<ProjectHyperspectralSeries> SelectedSeries { get;}

        public SelectedSeriesChangedActionSuccess(string projectId, List<ProjectHyperspectralSeries> selectedSeries) : base(Type)
        {
            ProjectId = projectId;
            // This is the list Run built with ToList, not the caller's original sequence.
            SelectedSeries = selectedSeries;
        }
    }
}
