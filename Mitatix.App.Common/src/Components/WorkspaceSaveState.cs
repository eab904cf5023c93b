/*
 * Tracks saving and deleting a workspace. IsBusy is set while started, Error holds a readable
 * failure message, and Done is set after success; ChangedDate is stamped when each instance is
 * built. Reduce builds a new instance for started, failed and succeeded messages, so a failure
 * clears Done and a new start clears the last error. DisableWorkspaceHintMessage resets to idle.
 */
using System;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;


namespace Mitatix.App.Common.Components
{
    public class WorkspaceSaveState
    {
        public DateTime ChangedDate { get; private set; }

        public bool IsBusy { get; set; }

        public string Error { get; set; }

        public bool Done { get; set; }

        public WorkspaceSaveState(bool busy, string error, bool done = false)
        {
            ChangedDate = DateTime.Now;
            IsBusy = busy;
            Error = error;
            Done = done;
        }

        public static WorkspaceSaveState Reduce(WorkspaceSaveState input, Message message)
        {
            switch (message.MessageType)
            {
                case "DisableWorkspaceHintMessage":
                    return new WorkspaceSaveState(false, null);
                case "FetchWorkspacesSuccess":
                    // Keeps the busy, error and done values and only restamps the time, so this
                    // same instance shows a newer ChangedDate after workspaces are fetched.
                    input.ChangedDate = DateTime.Now;
                    return input;
                case "DeleteWorkspaceStarted":
                    return new WorkspaceSaveState(true, null);
                case "SaveWorkspaceStarted":
                    return new WorkspaceSaveState(true, null);
                case "SaveWorkspaceFailed":
                    var failure = message.To<SaveWorkspaceFailed>();
                    // The failure's exception becomes the Error text; IsBusy and Done both end up
                    // false.
                    return new WorkspaceSaveState(false, failure.Exception.NiceMessage());
                case "DeleteWorkspaceFailed":
                    return new WorkspaceSaveState(false, message.To<DeleteWorkspaceFailed>().Exception.NiceMessage());
                case "DeleteWorkspaceSuccess":
                    return new WorkspaceSaveState(false, null, true);
                case "SaveWorkspaceSuccess":
                    return new WorkspaceSaveState(false, null, true);
                default:
                    return input;
            }
        }

    }
}
