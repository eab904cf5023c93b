/*
 * Recomputes the per-product counts for each editable used mineral group of one project, off the
 * calling thread, and reports progress through messages. The action captures a project id and a
 * product status, and Execute hands them to the static Run. Run reads the project from current
 * state, dispatches Started, builds the list inside Task.Run, then dispatches Success with that
 * list or Failed with the exception thrown. Every message carries ProjectId through
 * IProjectSpecific, so reducers can route it to the right project. When the project or its
 * editable list is missing, Run returns without dispatching anything.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class FillEditableUsedMineralGroupModelWithProductInfo: AsyncAction<AppState>
    {
        /// <summary>
        /// The same string is passed to the base constructor, so Type matches the name the action
        /// is created with.
        /// </summary>
        public const string Type = nameof(FillEditableUsedMineralGroupModelWithProductInfo);
        private string projectId;
        private ProductStatus productStatus;

        public FillEditableUsedMineralGroupModelWithProductInfo(string projectId, ProductStatus productStatus) : base(nameof(FillEditableUsedMineralGroupModelWithProductInfo))
        {
            this.projectId = projectId;
            this.productStatus = productStatus;
        }
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, productStatus);
        }

        /// <summary>
        /// Being static, the same work can run with explicit arguments and no action instance; any
        /// exception, including one from getState or the selector, ends in a Failed message instead
        /// of escaping.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, ProductStatus productStatus)
        {
            try
            {
                var state = getState();
                var project = AppStateSelectors.GetProject(state, projectId);
                // Returning here dispatches no message, so an unknown project id produces neither
                // Started nor Failed.
                if (project == null)
                    return;

                var SCState = project.SpectralClassification;
                var editableMinerals = SCState.EditableUsedMineralGroups.Object;

                // Also a silent return; an empty list is not caught here and still goes through,
                // yielding an empty Success result.
                if (editableMinerals == null)
                    return;

                // Sent before the background work so state can mark the fill as in progress; an
                // exception thrown above this line yields Failed with no Started before it.
                dispatch(new FillEditableUsedMineralGroupModelWithProductInfoStarted(projectId));

                var result = await Task.Run(() =>
                    {
                        // Only the list is copied; its items are the same objects the state holds,
                        // so the assignment below changes them in place.
                        var newEditableList = new List<EditableUsedMineralGroupModel>(editableMinerals);
                        foreach (var editableMineral in newEditableList)
                        {
                            // When UsedBy is null the null-conditional leaves ProductCountModels
                            // null, replacing any earlier value.
                            editableMineral.ProductCountModels =
                                editableMineral.UsedBy?.ToProductCountModel(project, productStatus);
                        }

                        return newEditableList;
                    });
                
                // Carries the copied list, whose items now have ProductCountModels set for the
                // given product status.
                dispatch(new FillEditableUsedMineralGroupModelWithProductInfoSuccess(projectId, result));
            }
            catch (Exception e)
            {
                // The exception is passed through unwrapped so reducers can inspect it.
                dispatch(new FillEditableUsedMineralGroupModelWithProductInfoFailed(projectId, e));
            }
        }
    }

    public class FillEditableUsedMineralGroupModelWithProductInfoStarted : Message, IProjectSpecific
    {
        public const string Type = nameof(FillEditableUsedMineralGroupModelWithProductInfoStarted);

        public FillEditableUsedMineralGroupModelWithProductInfoStarted(string projectId)
            :
            base(nameof(FillEditableUsedMineralGroupModelWithProductInfoStarted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class FillEditableUsedMineralGroupModelWithProductInfoDone : Message, IProjectSpecific
    {
        public const string Type = nameof(FillEditableUsedMineralGroupModelWithProductInfoDone);

        public FillEditableUsedMineralGroupModelWithProductInfoDone(string projectId)
            :
            base(nameof(FillEditableUsedMineralGroupModelWithProductInfoDone))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class FillEditableUsedMineralGroupModelWithProductInfoSuccess : Message, IProjectSpecific
    {
        public const string Type = nameof(FillEditableUsedMineralGroupModelWithProductInfoSuccess);

        /// <summary>
        /// The list is stored by reference, so Result is the same list Run built.
        /// </summary>
        public FillEditableUsedMineralGroupModelWithProductInfoSuccess(string projectId, List<EditableUsedMineralGroupModel> result)
            :
            base(nameof(FillEditableUsedMineralGroupModelWithProductInfoSuccess))
        {
            ProjectId = projectId;
            Result = result;
        }

        public string ProjectId { get; }

        public List<EditableUsedMineralGroupModel> Result { get; }
    }

    public class FillEditableUsedMineralGroupModelWithProductInfoFailed : Message, IProjectSpecific
    {
        public const string Type = nameof(FillEditableUsedMineralGroupModelWithProductInfoFailed);

        public FillEditableUsedMineralGroupModelWithProductInfoFailed(string projectId, Exception exception)
            :
            base(nameof(FillEditableUsedMineralGroupModelWithProductInfoFailed))
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get;}

        
    }
}
