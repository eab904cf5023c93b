/*
 * Prepares the spectral data needed to apply a spectral classification filter to a borehole. It
 * either schedules a background download of the matching multi-SOM class group for one box, or
 * dispatches a message that configures the mineral class mapping library data. Run picks the first
 * box of the borehole that has valid classification groups and finds the class group in that box
 * that matches the filter's sensor and SOM level. It then decides whether a download is due based
 * on download status, age and connectivity. Downloads go through a scheduled job whose completion
 * is reported as BoxDownloadJobCompleted. Started, Success and Failed messages bracket the whole
 * attempt.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class FetchSpectralDataForSpectralClassificationFilter : AsyncAction<AppState>
    {
        public const string Type =
            "FetchSpectralDataForSpectralClassificationFilter";

        readonly string projectId;
        readonly string boreholeId;
        readonly SpectralClassificationFilter filter;
        readonly ISpectralFileRetriever spectralFileRetriever;
        readonly IConnectivityWatcher connectivity;

        public FetchSpectralDataForSpectralClassificationFilter(string projectId,
            string boreholeId, SpectralClassificationFilter filter,
            ISpectralFileRetriever spectralFileRetriever,
            IConnectivityWatcher connectivity)
            : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.filter = filter;
            this.spectralFileRetriever = spectralFileRetriever;
            this.connectivity = connectivity;
        }

        public override Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            return
                Run(dispatch, getState, cancellationToken, projectId, boreholeId, filter,
                    spectralFileRetriever,
                    connectivity);
        }

        public static async Task Run(System.Action<Message> dispatch, System.Func<AppState> getState,
            CancellationToken cancellationToken,
            string projectId, string boreholeId, SpectralClassificationFilter filter,
            ISpectralFileRetriever spectralFileRetriever,
            IConnectivityWatcher connectivity)
        {
            try
            {
                var state = getState();

                // Only one box is examined: the first one the selector reports as having valid
                // classification groups.
                var firstBoxId = state.GetFirstBoxIdWithValidClassificationGroups(boreholeId);

                // With no such box, Run returns before Started is dispatched, so this path emits
                // no messages at all.
                if (firstBoxId == null) return;

                dispatch(new FetchSpectralDataForSpectralClassificationFilterStarted(projectId, boreholeId, filter));
                var boreholeState = state.GetProject(projectId).Boreholes[boreholeId];
                var boxState = boreholeState.Boxes[firstBoxId];
                var selectedMultiSom = GetSelectedMultiSom(boxState, filter);
                // A download is due when the class group was never downloaded, or when it was
                // downloaded more than 60 minutes ago and the device is online. In every other
                // case, including when no group matched, the mapping library data is configured
                // instead.
                if (ShouldDownloadDate(connectivity, selectedMultiSom))
                {
                    // Even when a download is due, it is skipped if the group has an error message
                    // or is already fetching. Success is still dispatched afterwards.
                    if(selectedMultiSom != null && selectedMultiSom.ErrorMessage == null && !selectedMultiSom.IsFetching)
                        DownloadSelectedMultiSomData(projectId, boreholeId, firstBoxId, spectralFileRetriever,
                        boreholeState.SpectralClassification, dispatch, selectedMultiSom);
                }
                else
                {
                    dispatch(Mosaic.SpectralClassification.Messages.ActionCreator.ConfigureMineralClassMappingsLibraryData(projectId, boreholeId, filter));
                }

                // Success means that the job was scheduled or that the mappings were configured.
                // It does not mean that a scheduled download has finished, because that result
                // arrives later through BoxDownloadJobCompleted.
                dispatch(new FetchSpectralDataForSpectralClassificationFilterSuccess(projectId,
                    boreholeId,
                    filter));
            }
            catch (System.Exception exception)
            {
                // Failures also cover lookups made with missing keys, such as a projectId or
                // boreholeId that is not in the state, or a filter with no ClassificationGroup.
                dispatch(new FetchSpectralDataForSpectralClassificationFilterFailed(projectId, boreholeId, filter,
                    exception
                ));
            }
        }

        /// <summary>
        /// Returns false for a null group. It returns true for any group not yet downloaded,
        /// regardless of connectivity. For a downloaded group it requires a LastUpdated value, as
        /// the assert states. Example: LastUpdated 90 minutes ago and online gives true, 90 minutes
        /// ago and offline gives false, and 30 minutes ago gives false.
        /// </summary>
        private static bool ShouldDownloadDate(IConnectivityWatcher connectivity, MultiSomClassGroupState selectedSomClassGroupState)
        {
            if (selectedSomClassGroupState == null) return false;
            if (!selectedSomClassGroupState.Downloaded) return true;
            Debug.Assert(selectedSomClassGroupState.LastUpdated != null,
                "selectedSomClassGroupState.LastUpdated != null");
            var lastUpdated = selectedSomClassGroupState.LastUpdated.Value;
            // Compares against local time from DateTime.Now. The stored LastUpdated therefore
            // needs to be in local time as well, or the 60-minute window shifts.
            return connectivity.IsOnline && lastUpdated < System.DateTime.Now.AddMinutes(-60);
        }

        private static MultiSomClassGroupState GetSelectedMultiSom(BoxState boxState,
            SpectralClassificationFilter filter)
        {
            // Null entries in the box's class group dictionary are dropped before matching.
            var allSomClassGroups = boxState.ClassGroups.Values.Where(x => x != null).ToList();
            if (allSomClassGroups == null) return null;
            // Returns the first group whose Sensor equals the filter's sensor and whose SomLevel
            // equals the filter's SOMLEVELNAME. It returns null when none matches, and the caller
            // treats that null as no download due.
            return allSomClassGroups.FirstOrDefault(x => x.Sensor == filter.Sensor
                                                         && x.SomLevel ==
                                                         filter.ClassificationGroup.SOMLEVELNAME);
        }

        private static void DownloadSelectedMultiSomData(string projectId, string boreholeId,
            string boxId, ISpectralFileRetriever spectralFileRetriever,
            SpectralClassificationState state, System.Action<Message> dispatch,
            MultiSomClassGroupState selectedMultiSom)
        {
            if (selectedMultiSom == null) return;

            // If spectral data is already tracked for this box and class group and is busy, the
            // call returns without dispatching, so the same group is not downloaded twice at once.
            if (state.BoxSpectralData.TryGetValue(boxId, selectedMultiSom, out var existingMulltiSomClassGroup) &&
                existingMulltiSomClassGroup.IsBusy)
                return;

            // The job is built for this single box. The scheduling message wraps the finished job
            // in a BoxDownloadJobCompleted that carries the project, borehole and box ids.
            var job = new DownloadSpectralDataForClassGroup(spectralFileRetriever, boxId, selectedMultiSom);
            var scheduleJobMessage =
                new ScheduleJobMessage(job,
                    completeJob =>
                        new BoxDownloadJobCompleted(projectId, boreholeId, boxId,
                            completeJob));

            // DownloadSpectralDataStarted, which carries the job instance, is dispatched before
            // the job is scheduled.
            dispatch(new DownloadSpectralDataStarted(projectId, boreholeId, boxId, selectedMultiSom, job));
            dispatch(scheduleJobMessage);
        }
    }

    /// <summary>
    /// Dispatched once a box with valid classification groups has been found, before any download
    /// decision is made.
    /// </summary>
    public class FetchSpectralDataForSpectralClassificationFilterStarted : Message,
        IBoreholeSpecific
    {
        public const string Type =
            "FetchSpectralDataForSpectralClassificationFilterStarted";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public SpectralClassificationFilter Filter { get; }

        public FetchSpectralDataForSpectralClassificationFilterStarted(string projectId,
            string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Filter = filter;
        }
    }


    /// <summary>
    /// Carries the same filter as Started, so handlers can match the two messages.
    /// </summary>
    public class FetchSpectralDataForSpectralClassificationFilterSuccess : Message,
        IBoreholeSpecific
    {
        public const string Type =
            "FetchSpectralDataForSpectralClassificationFilterSuccess";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public SpectralClassificationFilter Filter { get; }

        public FetchSpectralDataForSpectralClassificationFilterSuccess(string projectId,
            string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Filter = filter;
        }
    }

    /// <summary>
    /// Carries the filter and the caught exception that ended the attempt.
    /// </summary>
    public class FetchSpectralDataForSpectralClassificationFilterFailed : Message,
        IBoreholeSpecific
    {
        public const string Type =
            "FetchSpectralDataForSpectralClassificationFilterFailed";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public SpectralClassificationFilter Filter { get; }
        public System.Exception Exception { get; }

        public FetchSpectralDataForSpectralClassificationFilterFailed(string projectId,
            string boreholeId, SpectralClassificationFilter filter,
            System.Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Filter = filter;
            Exception = exception;
        }
    }
}
