/*
 * Saves one borehole's spatial groups through a spatial group store and reports the result with
 * three messages tagged with both project and borehole ids. Execute dispatches Started, awaits
 * SaveGroupsAsync with the caller's cancellation token, then dispatches Success with the list the
 * store returned, or Failed with any caught exception. The action class is internal while its
 * messages are public, so other assemblies can handle the messages but cannot construct this
 * action.
 */
using IXTADOR.Shared.Services.SpatialGroups;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions
{
    internal class SaveSpatialGroupsAction : AsyncAction<AppState>
    {
        public const string Type = "SaveSpatialGroups";

        private readonly string _projectId;
        private readonly string _boreholeId;
        /// <summary>
        /// The groups to save, held as a read-only list; this class only passes it on to the store.
        /// </summary>
        private readonly IReadOnlyList<SpatialGroupDto> _spatialGroups;
        private readonly ISpatialGroupStore _spatialGroupStore;

        public SaveSpatialGroupsAction(
            string projectId,
            string boreholeId,
            IReadOnlyList<SpatialGroupDto> spatialGroups,
            ISpatialGroupStore spatialGroupStore) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _spatialGroups = spatialGroups;
            _spatialGroupStore = spatialGroupStore;

        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new SaveSpatialGroupsStarted(_projectId, _boreholeId));

            try
            {
                // The token is handed to the store; if cancellation or any other error makes the
                // call throw, the catch below reports it as Failed instead of letting Execute
                // fault.
                var spatialGroups = await _spatialGroupStore.SaveGroupsAsync(_projectId, _boreholeId, _spatialGroups, cancellationToken);
                // Success carries the list returned by the store rather than the input list, so
                // handlers get what the store gave back, which may differ from what was sent.
                dispatch(new SaveSpatialGroupsSuccess(_projectId, _boreholeId, spatialGroups));
            }
            catch (Exception exception)
            {
                dispatch(new SaveSpatialGroupsFailed(_projectId, _boreholeId, exception));
            }
        }
    }

    public class SaveSpatialGroupsStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "SaveSpatialGroupsStarted";

        public SaveSpatialGroupsStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    public class SaveSpatialGroupsSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "SaveSpatialGroupsSuccess";

        public SaveSpatialGroupsSuccess(string projectId, string boreholeId, List<SpatialGroupDto> spatialGroups) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SpatialGroups = spatialGroups;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// The saved groups exactly as returned by SaveGroupsAsync.
        /// </summary>
        public List<SpatialGroupDto> SpatialGroups { get; }
    }

    public class SaveSpatialGroupsFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "SaveSpatialGroupsFailed";

        public SaveSpatialGroupsFailed(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
