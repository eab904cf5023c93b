/*
 * Converts a project's used mineral groups into editable display models and reports the outcome
 * through three messages. Execute dispatches Started, reads the app state once, runs the
 * conversion on the thread pool against that project, then dispatches Success with the resulting
 * list. An exception in any of these steps, including one raised by the conversion, is caught and
 * dispatched as Failure instead of propagating. Each message overrides members of its base message
 * type, so code that works with those base types can read the project id, the models or the
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ConvertUsedMineralGroupsToEditable : AsyncAction<AppState>
    {
        public const string Type = "ConvertUsedMineralGroupsToEditable";
        private readonly string projectId;
        /// <summary>
        /// The constructor only stores this sequence; it is not enumerated until the conversion
        /// runs inside Execute.
        /// </summary>
        private readonly IEnumerable<ProjectMineralGroup> usedMineralGroups;

        public ConvertUsedMineralGroupsToEditable(string projectId, IEnumerable<ProjectMineralGroup> usedMineralGroups) 
            : base(Type)
        {
            this.projectId = projectId;
            this.usedMineralGroups = usedMineralGroups;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new ConvertUsedMineralGroupsToEditableStarted(projectId));

                // getState is called here, once, on the calling thread; the background task works
                // from this state object rather than calling getState itself.
                var appState = getState();
                // Task.Run moves the conversion off the dispatching thread, and awaiting it
                // rethrows any conversion exception into the catch below.
                var mineralGroups = await Task.Run(() => usedMineralGroups.ToEditable(appState.GetProject(projectId)));
                dispatch(new ConvertUsedMineralGroupsToEditableSuccess(projectId, mineralGroups));
            }
            catch (Exception e)
            {
                dispatch(new ConvertUsedMineralGroupsToEditableFailure(projectId, e));
            }
        }
    }

    public class ConvertUsedMineralGroupsToEditableStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public const string Type = "ConvertUsedMineralGroupsToEditableStarted";

        public override string ProjectId { get; }

        public ConvertUsedMineralGroupsToEditableStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class ConvertUsedMineralGroupsToEditableSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "ConvertUsedMineralGroupsToEditableSuccess";

        public override string ProjectId { get; }
        /// <summary>
        /// Holds the list returned by ToEditable, passed through unchanged from Execute.
        /// </summary>
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public ConvertUsedMineralGroupsToEditableSuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class ConvertUsedMineralGroupsToEditableFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "ConvertUsedMineralGroupsToEditableFailure";

        public override string ProjectId { get; }
        public override Exception Exception { get; }

        public ConvertUsedMineralGroupsToEditableFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
