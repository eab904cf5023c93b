/*
 * Adapts a workspace record for display, deriving exactly one of public, private or virtual from
 * its access control and optionally exposing a command that shows its details.
 */
using System;
using System.Windows.Input;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels
{
    public class WorkspaceDisplayModel
    {
        public WorkspaceDTO Workspace { get; set; }

        public ICommand ShowInformationCommand { get; set; }

        public string Title => Workspace.Title;

        public string Description => Workspace.Description;

        /// <summary>
        /// AccessControl null means virtual; non-null with Everyone set means public; non-null
        /// without Everyone means private.
        /// </summary>
        public bool IsPublic => Workspace.AccessControl?.Everyone != null;

        public bool IsPrivate => Workspace.AccessControl != null && Workspace.AccessControl.Everyone == null;

        public bool IsVirtual => Workspace.AccessControl == null;

        public WorkspaceDisplayModel(WorkspaceDTO workspace, Action<WorkspaceDTO> showInformation)
        {
            Workspace = workspace;
            if (showInformation != null)
            {
                // The lambda captures the constructor argument rather than the Workspace property,
                // so reassigning Workspace later does not change what the command passes; without
                // a callback the command stays null.
                ShowInformationCommand = new MvxCommand(() => showInformation.Invoke(workspace));
            }
        }
    }

}
