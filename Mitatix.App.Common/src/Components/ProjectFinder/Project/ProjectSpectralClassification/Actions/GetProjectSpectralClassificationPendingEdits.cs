/*
 * Compares a project's editable spectral-classification state with its saved state and publishes
 * the differences. Execute reads the project from state once, builds two pending-edit lists on a
 * thread-pool task, and dispatches one Success message holding both. A mineral group counts as
 * edited when it has no saved group of the same title or differs from it. A borehole counts when
 * it holds unsaved mineral-class mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class GetProjectSpectralClassificationPendingEdits : AsyncAction<AppState>
    {
        public const string Type = "GetProjectSpectralClassificationPendingEdits";

        private readonly string _projectId;

        public GetProjectSpectralClassificationPendingEdits(string projectId) : base(Type)
        {
            _projectId = projectId;
        }

        /// <summary>
        /// There is no Started or Failed message here. An exception from the selector or from
        /// either list builder propagates out of Execute, and nothing is dispatched.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Get project
            var projectState = AppStateSelectors.GetProject(getState(), _projectId);
            // Both lists are built from the projectState captured before the task starts, and
            // getState is not called again inside it.
            var result = await Task.Run(()=>
                new ProjectSpectralClassificationPendingEditsModel
                {
                    EditedMinerals =GetEditedMineralsEdits(projectState),
                    EditedSpectralClassifications =  GetEditedSpectralClassifications(projectState)
                });

            dispatch(new GetProjectSpectralClassificationPendingEditsSuccess(_projectId, result));
        }

        private List<BoreholeState> GetEditedSpectralClassifications(ProjectState projectState)
        {
            // The null-conditional chain yields null for a borehole with no spectral
            // classification or no mapping object. Comparing with true turns that null into false,
            // so only boreholes with at least one unsaved mapping are kept.
            return projectState.Boreholes.Values
                .Where(x => x.SpectralClassification?.UnsavedMineralClassMappings.Object?.Any() == true)
                .ToList();
        }

        private List<EditableUsedMineralGroupModel> GetEditedMineralsEdits(ProjectState projectState)
        {
            var projectSpectralClassificationState = projectState.SpectralClassification;

            var editedMinerals = new List<EditableUsedMineralGroupModel>();

            foreach (var model in projectSpectralClassificationState.EditableUsedMineralGroups.Object)
            {
                // This matches by Title only. If several saved groups share a title, only the
                // first is compared, and a model whose title is absent is always counted as
                // edited.
                var originalProjectMineralGroup = projectSpectralClassificationState.ProjectMineralGroups.Object.FirstOrDefault(x => x.Title == model.Title);

                // The object cast selects the Equals(object) overload, so that type's equality
                // decides whether a group with a matching title is reported.
                if (originalProjectMineralGroup == null || !model.Equals((object)originalProjectMineralGroup))
                    editedMinerals.Add(model);
            }

            return editedMinerals;
        }
    }

    public class GetProjectSpectralClassificationPendingEditsSuccess : Message, IProjectSpecific
    {
        public const string Type = "GetProjectSpectralClassificationPendingEditsSuccess";

        public ProjectSpectralClassificationPendingEditsModel PendingEdits { get; }
        public string ProjectId { get; }
        public GetProjectSpectralClassificationPendingEditsSuccess(string projectId, ProjectSpectralClassificationPendingEditsModel pendingEdits) : base(Type)
        {
            ProjectId = projectId;
            PendingEdits = pendingEdits;
        }
    }
}
