/*
 * Message reporting a saved workspace, the time passed in as now, and whether the workspace is
 * new.
 */
using System;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class SaveWorkspaceSuccess : Message, IProjectSpecific
    {
        public new const string Type = "SaveWorkspaceSuccess";

        public SaveWorkspaceSuccess(WorkspaceDTO workspaces, DateTime now, bool isNew) : base(Type)
        {
            Workspace = workspaces;
            // ProjectId is read from the workspace itself, so a null workspace throws
            // NullReferenceException here instead of producing a message.
            ProjectId = workspaces.ProjectId;
            New = isNew;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public WorkspaceDTO Workspace { get; }
        public bool New { get; }
    }
}
