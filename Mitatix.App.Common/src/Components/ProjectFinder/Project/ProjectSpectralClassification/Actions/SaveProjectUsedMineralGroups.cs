/*
 * Saves a project's edited used mineral groups through the writer and reports the outcome as
 * messages. Run converts the editable groups from the project's spectral classification, and an
 * empty list ends the call without any message. Otherwise it sends Started and writes the list
 * together with the editable state's modified date. It then sends Success with the returned data
 * and date when the writer reports a change, or Done when it does not. Exceptions become a Failure
 * message and are rethrown only with shouldBubbleFailure.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class SaveProjectUsedMineralGroups : AsyncAction<AppState>
    {
        IXTADOR.Shared.Services.Classification.IProjectMineralGroupWriteModel writer;
        string projectId;

        public const string Type = "SaveProjectUsedMineralGroups";

        public SaveProjectUsedMineralGroups(string projectId, IXTADOR.Shared.Services.Classification.IProjectMineralGroupWriteModel writer) :base(Type)
        {
            this.writer = writer;
            this.projectId = projectId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, projectId, writer);
        }

        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, IXTADOR.Shared.Services.Classification.IProjectMineralGroupWriteModel writer, bool shouldBubbleFailure = false)
        {
            // An exception while reading state is caught too, producing Failure with no preceding
            // Started.
            try
            {
                var state = getState().GetProject(projectId).SpectralClassification;
                var projectMineralGroups = state.EditableUsedMineralGroups.Object.ToUsedMineralGroup();
                // This return comes before Started, so an empty edit list never leaves a Started
                // without a matching Done or Success.
                if (projectMineralGroups.Count == 0)
                {
                    return;
                }
                dispatch(new SaveProjectUsedMineralGroupsStarted(projectId));

                var result = await writer.SetEditedProjectUsedMineralGroup(projectId, projectMineralGroups, state.EditableUsedMineralGroups.ModifiedDate);
                if (result.DidChange)
                {
                    dispatch(new SaveProjectUsedMineralGroupsSuccess(projectId, result.Data, result.ModifiedDate));
                }
                else
                {
                    dispatch(new SaveProjectUsedMineralGroupsDone(projectId));
                }

            }
            catch (Exception e)
            {
                dispatch(new SaveProjectUsedMineralGroupsFailure(projectId, e));

                if (shouldBubbleFailure)
                {
                    throw;
                }
            }
        }
    }

}
