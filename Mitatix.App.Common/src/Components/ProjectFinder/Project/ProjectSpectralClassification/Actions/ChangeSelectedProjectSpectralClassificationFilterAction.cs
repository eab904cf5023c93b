/*
 * Switches every borehole of one project to a chosen spectral classification filter, as an async
 * action that dispatches messages rather than changing state itself. Run reads the project from
 * current state, then dispatches a Started message, one mineral-filter change per eligible
 * borehole (built by the mosaic action creator), and finally Success. If any step inside the loop
 * or the Success dispatch throws, a Failure message is dispatched instead. All three message
 * classes carry the project id through IProjectSpecific. Success also carries the chosen filter,
 * and Failure carries the caught exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using IXTADOR.Shared.Services.SpectralOperations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class
        ChangeSelectedProjectSpectralClassificationFilter : AsyncAction<AppState>
    {
        /// <summary>
        /// This constant is passed to the base constructor and reused by nothing else here, so it
        /// names this action apart from its three result messages.
        /// </summary>
        public const string Type = "ChangeSelectedProjectSpectralClassificationFilter";

        private readonly ISpectralFileRetriever spectralFileRetriever;
        private readonly IConnectivityWatcher connectivity;
        private readonly string projectId;
        private readonly SpectralClassificationFilter filter;

        public ChangeSelectedProjectSpectralClassificationFilter(string projectId,
            SpectralClassificationFilter filter, ISpectralFileRetriever spectralFileRetriever,
            IConnectivityWatcher connectivity) : base(Type)
        {
            this.projectId = projectId;
            this.connectivity = connectivity;
            this.spectralFileRetriever = spectralFileRetriever;
            this.filter = filter;
        }


        /// <summary>
        /// Delegates to the static Run so other code can apply a project-wide filter without
        /// building this action.
        /// </summary>
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, filter, spectralFileRetriever, connectivity);
        }

        /// <summary>
        /// Run keeps no state of its own and receives every input as a parameter. The boreholes it
        /// walks are whatever getState returns when the loop starts, not the state at the time the
        /// action was built.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken, string projectId,
            SpectralClassificationFilter filter,
            ISpectralFileRetriever spectralFileRetriever,
            IConnectivityWatcher connectivity)
        {
            // Started is dispatched outside the try block. If this dispatch throws, the exception
            // reaches the caller directly instead of becoming a Failure message.
            dispatch(new ChangeSelectedProjectSpectralClassificationFilterStarted(projectId));

            try
            {

                // ToList takes a snapshot of the boreholes, because each dispatch inside the loop
                // can replace state while it is being enumerated.
                foreach (var boreholeState in AppStateSelectors.GetProject(getState(), projectId).Boreholes.Values
                    .ToList())
                {
                    var boreholeId = boreholeState._id;

                    // When EditableMineralClassMappings holds no object, the borehole is skipped
                    // too. The null test sits before the Keys lookup in the condition, so a
                    // missing mapping never throws.
                    var spectralClassification = boreholeState.SpectralClassification;

                    // A borehole is switched only when it is not already on the filter and its own
                    // mappings contain it; boreholes lacking the filter are skipped silently, not
                    // failed.
                    if (spectralClassification.SelectedSpectralClassificationFilter.Object != filter &&
                        spectralClassification.EditableMineralClassMappings.Object != null &&
                        spectralClassification.EditableMineralClassMappings.Object.Keys.Contains(filter))
                    {
                        // Each borehole change is its own dispatched action, so a failure partway
                        // leaves earlier boreholes already switched.
                        dispatch(Mosaic.SpectralClassification.Messages.ActionCreator.ChangeSelectedMineralFilterAction(projectId, boreholeId, filter));
                    }
                }
                // Success is dispatched even when no borehole changed, so the project-level filter
                // is still recorded.
                dispatch(new ChangeSelectedProjectSpectralClassificationFilterSuccess(projectId, filter));
            }
            catch (Exception exception)
            {
                // The exception is caught and turned into a message rather than rethrown, so the
                // returned task still completes normally. A failure raised by one borehole's
                // dispatch stops the loop, and the boreholes after it are left unchanged.
                dispatch(new ChangeSelectedProjectSpectralClassificationFilterFailure(projectId, exception));
            }
        }


    }


    /// <summary>
    /// Dispatched once per run, before any borehole is examined, so that handlers can mark the
    /// project as busy.
    /// </summary>
    public class ChangeSelectedProjectSpectralClassificationFilterStarted : Message, IProjectSpecific
    {
        public const string Type = "ChangeSelectedProjectSpectralClassificationFilterStarted";

        public string ProjectId { get; }

        public ChangeSelectedProjectSpectralClassificationFilterStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
    /// <summary>
    /// Dispatched after the borehole loop finishes without throwing. It holds the same filter value
    /// the loop compared against.
    /// </summary>
    public class ChangeSelectedProjectSpectralClassificationFilterSuccess : Message, IProjectSpecific
    {
        public const string Type = "ChangeSelectedProjectSpectralClassificationFilterSuccess";
        public string ProjectId { get; }
        public SpectralClassificationFilter Filter { get; }

        public ChangeSelectedProjectSpectralClassificationFilterSuccess(string projectId,
            SpectralClassificationFilter filter) : base(Type)
        {
            ProjectId = projectId;
            Filter = filter;
        }
    }

    /// <summary>
    /// The exception is stored as caught, so handlers receive the original error rather than a copy
    /// or summary of it.
    /// </summary>
    public class ChangeSelectedProjectSpectralClassificationFilterFailure : Message, IProjectSpecific
    {
        public const string Type = "ChangeSelectedProjectSpectralClassificationFilterFailure";
        public string ProjectId { get; }
        public Exception Exception { get; }
        public ChangeSelectedProjectSpectralClassificationFilterFailure(string projectId, Exception exception) : base(
            Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }


}
