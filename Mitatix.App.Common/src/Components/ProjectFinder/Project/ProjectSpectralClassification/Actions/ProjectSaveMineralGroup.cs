/*
 * Saves a mineral group for a project through a write model and reports progress as messages. The
 * action keeps the project id, group and writer it was constructed with, and Execute awaits the
 * static Run with them. Run dispatches Started, awaits AddMineralGroup, then dispatches Success
 * with the group the writer returned. If anything between those steps throws, it dispatches
 * Failure with the exception instead. Every message here implements IProjectSpecific and exposes
 * ProjectId, so a handler can tell which project a message belongs to.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ProjectSaveMineralGroup : AsyncAction<AppState>
    {
        IMineralGroupLookupWriteModel writeModel;
        string projectId;
        MineralGroup mineralGroup;

        public const string Type = "ProjectSaveMineralGroup";

        /// <summary>
        /// The constructor only stores its arguments; nothing is validated until Run uses them.
        /// </summary>
        public ProjectSaveMineralGroup(string projectId, MineralGroup mineralGroup, IMineralGroupLookupWriteModel writeModel) : base("ProjectSaveMineralGroup")
        {
            this.writeModel = writeModel;
            this.projectId = projectId;
            this.mineralGroup = mineralGroup;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Execute adds no logic of its own, so Run can be called directly with explicit
            // arguments to get the same dispatch sequence.
            await Run(dispatch, getState, cancellationToken, projectId, mineralGroup, writeModel);
        }

        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, MineralGroup mineralGroup, IMineralGroupLookupWriteModel writer)
        {

            try
            {

                // Started goes out before the write begins, so it is always followed by exactly
                // one Success or Failure unless dispatch itself throws.
                dispatch(new ProjectSaveMineralGroupStarted(projectId));

                // The value returned by AddMineralGroup is what reaches the Success message, not
                // the mineralGroup argument; whatever the writer returns is passed on unchanged.
                var client = await writer.AddMineralGroup(projectId, mineralGroup);

                dispatch(new ProjectSaveMineralGroupSuccess(projectId, client));
            }
            catch (Exception ex)
            {
                // Any exception from dispatching Started or from AddMineralGroup ends up here.
                dispatch(new ProjectSaveMineralGroupFailure(projectId, ex));
            }
        }
    }

    public class ProjectSaveMineralGroupStarted : Message, IProjectSpecific
    {
        public const string Type = "ProjectSaveMineralGroupStarted";

        public ProjectSaveMineralGroupStarted(string projectId) : base("ProjectSaveMineralGroupStarted")
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Done carries only the project id, with no group or exception attached.
    /// </summary>
    public class ProjectSaveMineralGroupDone : Message, IProjectSpecific
    {
        public const string Type = "ProjectSaveMineralGroupDone";

        public ProjectSaveMineralGroupDone(string projectId) : base("ProjectSaveMineralGroupDone")
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ProjectSaveMineralGroupSuccess : Message, IProjectSpecific
    {

        public const string Type = "ProjectSaveMineralGroupSuccess";

        public string ProjectId { get; }
        /// <summary>
        /// Holds the group returned by the write model, which may differ from the one that was
        /// sent.
        /// </summary>
        public MineralGroup MineralGroup { get; }

        public ProjectSaveMineralGroupSuccess(string projectId, MineralGroup mineralGroup) : base("ProjectSaveMineralGroupSuccess")
        {
            ProjectId = projectId;
            MineralGroup = mineralGroup;
        }
    }

    public class ProjectSaveMineralGroupFailure : Message, IProjectSpecific
    {

        public const string Type = "ProjectSaveMineralGroupFailure";

        public ProjectSaveMineralGroupFailure(string projectId, Exception exception) : base("ProjectSaveMineralGroupFailure")
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        /// <summary>
        /// Holds the exception exactly as caught in Run.
        /// </summary>
        public Exception Exception { get; }
    }
}
