/*
 * Message types for editing, deleting and loading workspaces, each passing its Type string to the
 * Message base so handlers can match on it. All but the layer removal message implement
 * IProjectSpecific and expose the project they concern. WorkspaceLayerMiddleware uses that
 * interface to ignore selection messages for a project other than the one on screen. Values are
 * set in the constructors and, except for the segment report, cannot be changed afterwards.
 */
using System;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{

    /// <summary>
    /// Carries replacement display settings for one segment report, picked out by UniqueId within
    /// the project; Report is the only settable property in this file.
    /// </summary>
    public class ChangeSettingsForSegmentReportMessage : Message, IProjectSpecific
    {
        public const string Type = "ChangeSettingsForSegmentReportMessage";
        public ChangeSettingsForSegmentReportMessage(string projectId, string uniqueId, SegmentReportDisplayModel report) : base(Type)
        {
            UniqueId = uniqueId;
            Report = report;
            this.ProjectId = projectId;
        }

        public string ProjectId { get; }

        public string UniqueId { get; }

        public SegmentReportDisplayModel Report { get; set; }
    }

    public class CancelWorkspaceEditMessage : Message, IProjectSpecific
    {
        public const string Type = "CancelWorkspaceEditMessage";

        public CancelWorkspaceEditMessage(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class EditLayerForWorkspaceMessage : Message, IProjectSpecific
    {
        /// <summary>
        /// The type string differs from the class name, so code that matches on message type must
        /// look for this string.
        /// </summary>
        public const string Type = "RenameLayerForWorkspaceMessage";
        public EditLayerForWorkspaceMessage(string projectId, WorkspaceLayer workspaceLayer) : base(Type)
        {
            ProjectId = projectId;
            WorkspaceLayer = workspaceLayer;
        }

        public string ProjectId { get; }

        public WorkspaceLayer WorkspaceLayer { get; }
    }

    /// <summary>
    /// Identifies the layer only by its workspace layer id and carries no project id.
    /// </summary>
    public class RemoveLayerFromWorkspaceMessage : Message
    {
        public const string Type = "RemoveLayerFromWorkspaceMessage";

        public RemoveLayerFromWorkspaceMessage(string workspaceLayerId) : base(Type)
        {
            WorkspaceLayerId = workspaceLayerId;
        }

        public string WorkspaceLayerId { get; }
    }

    public class DeleteWorkspaceFailed : Message, IProjectSpecific
    {
        public const string Type = "DeleteWorkspaceFailed";
        /// <summary>
        /// Failure messages carry the exception caught by the action that dispatched them.
        /// </summary>
        public DeleteWorkspaceFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
    }

    /// <summary>
    /// Carries only the project id; the deleted workspace is first named in the success message.
    /// </summary>
    public class DeleteWorkspaceStarted : Message, IProjectSpecific
    {
        public const string Type = "DeleteWorkspaceStarted";

        public DeleteWorkspaceStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class DeleteWorkspaceSuccess : Message, IProjectSpecific
    {
        public const string Type = "DeleteWorkspaceSuccess";

        /// <summary>
        /// The time passed in by DeleteWorkspace is local time from DateTime.Now.
        /// </summary>
        public DeleteWorkspaceSuccess(string projectId, string workspaceId, DateTime now) : base(Type)
        {
            ProjectId = projectId;
            WorkspaceId = workspaceId;
            AtTime = now;
        }

        public string ProjectId { get; }

        public DateTime AtTime { get; }

        public string WorkspaceId { get; }
    }

    /// <summary>
    /// Dispatched by LoadWorkspaces when fetching the list, or rewriting it, throws.
    /// </summary>
    public class FetchWorkspacesFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchWorkspacesFailed";
        public FetchWorkspacesFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
    }

}
