using System;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;
using DeleteWorkspaceFailed = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceFailed;
using DeleteWorkspaceStarted = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceStarted;
using DeleteWorkspaceSuccess = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceSuccess;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions
{
    public class SaveWorkspace : AsyncAction<AppState>
    {
        public const string Type = "SaveWorkspace";
        private readonly IWorkspaceWriteModel _writeModel;
        private readonly IWorkspaceReadModel _readModel;
        private WorkspaceDTO _workspace;
        private readonly bool _refresh;

        /// <summary>
        /// The write and read models must be non-null, while workspace may be null. The refresh
        /// flag is stored as given.
        /// </summary>
        public SaveWorkspace(IWorkspaceWriteModel writeModel, IWorkspaceReadModel readModel, WorkspaceDTO workspace, bool refresh) : base(Type)
        {
            _writeModel = writeModel ?? throw new ArgumentNullException(nameof(writeModel));
            _workspace = workspace;
            _readModel = readModel ?? throw new ArgumentNullException(nameof(readModel));
            _refresh = refresh;
        }
    }
}
