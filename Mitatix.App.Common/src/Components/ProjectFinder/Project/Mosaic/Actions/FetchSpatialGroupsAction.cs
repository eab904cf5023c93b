/*
 * Loads the spatial groups for one project and borehole from a store and reports progress as three
 * messages. Started is dispatched first, then either Success with the returned list or Failed with
 * the exception. Execute only forwards its stored fields to the static Run, so other code can run
 * the same sequence directly and pass an optional callback. Every message carries the project and
 * borehole ids so its receivers know which borehole the result belongs to.
 */
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpatialGroups;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions
{
    internal class FetchSpatialGroupsAction : AsyncAction<AppState>
    {
        /// <summary>
        /// Passed to the base constructor as this action's identifier.
        /// </summary>
        public const string Type = "FetchSpatialGroups";
        private readonly string _projectId;
        private readonly string _boreholeId;
        /// <summary>
        /// Supplied by the caller and held until Execute runs, rather than resolved from a
        /// container.
        /// </summary>
        private readonly ISpatialGroupStore _spatialGroupStore;

        public FetchSpatialGroupsAction(string projectId, string boreholeId, ISpatialGroupStore spatialGroupStore)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _spatialGroupStore = spatialGroupStore;
        }

        /// <summary>
        /// No callback is passed here, so Run's callback parameter stays null.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, _projectId, _boreholeId, _spatialGroupStore);
        }

        /// <summary>
        /// The callback runs only after Success has been dispatched and never on failure. If the
        /// callback itself throws, the catch below still dispatches Failed, so receivers can see
        /// Success followed by Failed for the same ids.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, string boreholeId, ISpatialGroupStore spatialGroupStore, Action<List<SpatialGroupDto>> callback = null)
        {
            // Dispatched before the first await, so Started always comes before Success or Failed.
            dispatch(new FetchSpatialGroupsStarted(projectId, boreholeId));

            try
            {
                // A cancellation through the token surfaces as an exception and so also ends as a
                // Failed message.
                var spatialGroups = await spatialGroupStore.GetGroupsAsync(projectId, boreholeId, cancellationToken);
                dispatch(new FetchSpatialGroupsSuccess(projectId, boreholeId, spatialGroups));
                callback?.Invoke(spatialGroups);
            }
            catch (Exception ex)
            {
                // Every exception is turned into a message and none is rethrown, so the task
                // returned by Run completes normally even when the fetch fails.
                dispatch(new FetchSpatialGroupsFailed(projectId, boreholeId, ex));
            }
        }
    }

    public class FetchSpatialGroupsStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchSpatialGroupsStarted);

        public FetchSpatialGroupsStarted(string projectId, string boreholeId)
            : base(nameof(FetchSpatialGroupsStarted))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    public class FetchSpatialGroupsSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchSpatialGroupsSuccess);

        public FetchSpatialGroupsSuccess(string projectId, string boreholeId, List<SpatialGroupDto> spatialGroups)
            : base(nameof(FetchSpatialGroupsSuccess))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // Holds the list reference exactly as the store returned it.
            SpatialGroups = spatialGroups;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public List<SpatialGroupDto> SpatialGroups { get; }
    }

    public class FetchSpatialGroupsFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchSpatialGroupsFailed);

        public FetchSpatialGroupsFailed(string projectId, string boreholeId, Exception exception)
            : base(nameof(FetchSpatialGroupsFailed))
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
