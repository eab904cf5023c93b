/*
 * Message delivering the workspaces fetched for a project, together with the time passed in as
 * now. The sequence is stored as given, so a deferred query would run again on each enumeration.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class FetchWorkspacesSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchWorkspacesSuccess";

        public FetchWorkspacesSuccess(string projectId, IEnumerable<WorkspaceDTO> workspaces, DateTime now) : base(Type)
        {
            Workspaces = workspaces;
            ProjectId = projectId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public IEnumerable<WorkspaceDTO> Workspaces { get; }
    }
}
