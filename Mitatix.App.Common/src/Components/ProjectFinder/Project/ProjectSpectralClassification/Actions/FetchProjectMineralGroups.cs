/*
 * Loads a project's mineral groups and reports progress as messages. Execute reads the project
 * from the current state, dispatches Started, and asks the read model for groups relative to the
 * stored modified date. It then dispatches exactly one of Success, Done or Failure. The project's
 * permission set decides which read-model call is used, and the returned Cachable's DidChange flag
 * decides whether new data is sent or only completion is signalled. Every message carries the
 * project id so it can be applied to the matching project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class FetchProjectMineralGroups : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectMineralGroups";

        /// <summary>
        /// Selects which project is read from state, and is the id every dispatched message
        /// carries.
        /// </summary>
        private readonly string _projectId;
        /// <summary>
        /// Source of the mineral groups; both of its fetch methods take the project id and the last
        /// known modified date.
        /// </summary>
        private readonly IProjectMineralGroupReadModel _readModel;
        private readonly bool _force;

        public FetchProjectMineralGroups(
            string projectId, 
            IProjectMineralGroupReadModel readModel,
            bool force
        ) : base(Type)
        {
            _projectId = projectId;
            _readModel = readModel;
            _force = force;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // The project lookup sits outside the try block, so an exception here propagates out
            // of Execute with no Started or Failure message dispatched.
            var project = AppStateSelectors.GetProject(getState(), _projectId);
            var spectralClassification = project.SpectralClassification;

            // Dispatched before the awaited read, so state can reflect a fetch in progress while
            // the read model works.
            dispatch(new FetchProjectMineralGroupsStarted(_projectId));

            try
            {
                Cachable<List<ProjectMineralGroup>> projectMineralGroups;

                // A project that allows editing either minerals or spectral classification is read
                // through the edited-groups call, and any other project uses the plain read. Both
                // calls pass the stored ModifiedDate, and the result is reported through DidChange
                // below.
                if (project.PermissionSet.CanEditProjectMinerals)
                {
                    projectMineralGroups = await _readModel.GetEditedProjectUsedMineralGroup(
                        _projectId,
                        spectralClassification.ProjectMineralGroups.ModifiedDate
                    );
                }
                else if (project.PermissionSet.CanEditSpectralClassification)
                {
                    projectMineralGroups = await _readModel.GetEditedProjectUsedMineralGroup(
                        _projectId,
                        spectralClassification.ProjectMineralGroups.ModifiedDate
                    );
                }
                else
                {
                    projectMineralGroups = await _readModel.GetProjectMineralGroup(
                        _projectId,
                        spectralClassification.ProjectMineralGroups.ModifiedDate
                    );
                }

                // DidChange picks the outcome: true sends the fetched list with its modified date,
                // false sends only Done and supplies no data.
                if (projectMineralGroups.DidChange)
                {
                    dispatch(new FetchProjectMineralGroupsSuccess(
                        _projectId,
                        projectMineralGroups.Data,
                        projectMineralGroups.ModifiedDate
                    ));
                }
                else
                {
                    dispatch(new FetchProjectMineralGroupsDone(_projectId));
                }
            }
            catch (Exception e)
            {
                // Any exception from the read, including one from reading the stored ModifiedDate,
                // becomes a Failure message instead of faulting the returned task.
                dispatch(new FetchProjectMineralGroupsFailure(_projectId, e));
            }
        }
    }

    public class FetchProjectMineralGroupsStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralGroupsStarted";

        public FetchProjectMineralGroupsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class FetchProjectMineralGroupsDone : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralGroupsDone";

        public FetchProjectMineralGroupsDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class FetchProjectMineralGroupsSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralGroupsSuccess";

        public List<ProjectMineralGroup> MineralGroups { get; }
        public string ProjectId { get; }
        /// <summary>
        /// Nullable, taken as-is from the Cachable result.
        /// </summary>
        public DateTime? ModifiedDate { get; }

        public FetchProjectMineralGroupsSuccess(
            string projectId,
            List<ProjectMineralGroup> projectMineralGroups,
            DateTime? modifiedDate) : base(Type)
        {
            ProjectId = projectId;
            MineralGroups = projectMineralGroups;
            ModifiedDate = modifiedDate;
        }
    }

    public class FetchProjectMineralGroupsFailure : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralGroupsFailure";

        public FetchProjectMineralGroupsFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
