/*
 * Reports a successful permissions fetch for one project. It carries the permission set and a
 * caller-supplied timestamp, and is not tagged through IProjectSpecific.
 */
using System;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectPermissionsSuccess : Message
    {
        public const string Type = "FetchProjectPermissionsSuccess";

        public FetchProjectPermissionsSuccess(string projectId, ProjectPermissionSet permissionSet, DateTime now) : base(Type)
        {
            PermissionSet = permissionSet;
            ProjectId = projectId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public ProjectPermissionSet PermissionSet { get; }
    }
}
