/*
 * Message reporting that saving a project's workspace failed, carrying the exception as given,
 * with the project id exposed through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class SaveWorkspaceFailed : Message, IProjectSpecific
    {
        public const string Type = "SaveWorkspaceFailed";

        public SaveWorkspaceFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
    }
}
