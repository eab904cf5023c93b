/*
 * Drives the offline download of a borehole as a chain of store messages. Handle holds back a
 * download request behind a sign-in prompt until the token is persisted, then starts the download.
 * It lets each message reach the reducers first. Each "fetch succeeded" message brings control
 * back to ContinueAfterBoreholeDataDownload, which dispatches the next piece still missing:
 * annotation groups, annotation instances, then box data. Once all are present, mosaic images are
 * queued to run one after another and report, spectral and image files are handed to the job
 * manager as jobs. A store subscription set up in Initialize turns download entries whose step is
 * Done into DownloadBoreholeCompleted messages, and Initialize also restarts downloads already
 * recorded in the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download
{
    /// <summary>
    /// Middleware that reacts to messages after they have passed to the next handler. All progress
    /// is kept in the store's DownloadState, not in this object.
    /// </summary>
    public class DownloadBoreholeMiddleware : IMiddleware<AppState>
    {
        private readonly ICsvReportRetriever _reportRetriever;
        private readonly IJobManager _jobManager;
        /// <summary>
        /// Used for the normal and HD image jobs. Mosaic downloads resolve their own downloader
        /// from the Mvx container instead.
        /// </summary>
        private readonly IImageProductDownloader _fileProvider;
        private readonly ISpectralFileRetriever _spectralFileRetriever;
        /// <summary>
        /// Its PersistToken flag decides whether a download request goes to the confirm dialog or
        /// straight to the download path.
        /// </summary>
        private readonly ITokenStore _tokenStore;
        /// <summary>
        /// Creates the ConfirmDialogViewModel shown before a download while the token is not
        /// persisted.
        /// </summary>
        private readonly IMvxViewModelLoader _loader;
        private Action _unsubscribe;

        public DownloadBoreholeMiddleware(ICsvReportRetriever reportRetriever, IJobManager jobManager, IImageProductDownloader fileProvider, ISpectralFileRetriever spectralFileRetriever, ITokenStore tokenStore, IMvxViewModelLoader loader)
        {
            _reportRetriever = reportRetriever;
            _jobManager = jobManager;
            _fileProvider = fileProvider;
            _spectralFileRetriever = spectralFileRetriever;
            _tokenStore = tokenStore;
            _loader = loader;
        }

        /// <summary>
        /// Subscribes before resuming, so state changes caused by the resumed downloads are seen by
        /// StateChanged.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
            _unsubscribe = store.Subscribe(state => { StateChanged(store, state); });
            ResumeInProgressDownloads(store);
        }

        private void ResumeInProgressDownloads(IStore<AppState> store)
        {
            // The entries are copied first, so messages dispatched inside the loop cannot change
            // the collection being walked. A null BoreholeDownloads means nothing to resume.
            var downloadingBoreholes = store.State.DownloadState.BoreholeDownloads?.ToDictionary(x => x.Key, x => x.Value);
            if (downloadingBoreholes == null)
            {
                return;
            }

            foreach (var borehole in downloadingBoreholes)
            {
                // Each key is a borehole id and each value carries that borehole's project id.
                StartBoreholeDownload(store, borehole.Value.ProjectId, borehole.Key);
            }
        }

        /// <summary>
        /// A borehole that is no longer in the state has its download cancelled. Otherwise the
        /// download is marked started. If the details are already loaded, it goes straight to the
        /// next missing piece. If not, a details load is requested, and its
        /// FetchBoreholeDetailsSuccess message resumes the chain in Handle.
        /// </summary>
        private void StartBoreholeDownload(IStore<AppState> store, string projectId, string boreholeId)
        {
            var boreholeState = AppStateSelectors.GetBorehole(store.State, projectId, boreholeId);
            if (boreholeState == null)
            {
                store.Dispatch(ActionsCreator.CancelBoreholeDownload(boreholeId));
                return;
            }

            store.Dispatch(ActionsCreator.DownloadBoreholeStarted(projectId, boreholeId));

            if (boreholeState.HasData)
            {
                ContinueAfterBoreholeDataDownload(store, projectId, boreholeState);
                return;
            }

            store.Dispatch(ActionsCreator.LoadBoreholeDetails(projectId, boreholeId));
        }

        /// <summary>
        /// Message entry point. While the token is not persisted, only the first block runs:
        /// messages that are not a download request pass straight to next, and none of the cancel
        /// or switch handling below happens.
        /// </summary>
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Unless we're persisting the token, we show a pop-up before starting to download to
            // make user aware that they will not be able to turn off their device after they press download.
            if (!_tokenStore.PersistToken)
            {
                var downloadBoreholeAction = message as DownloadBoreholeAction<AppState>;
                if (downloadBoreholeAction == null)
                {    // Not a download - we ignore
                    next(message);
                    return;
                }
                var confirmVm =
                        _loader.LoadViewModel(new MvxViewModelRequest(typeof(ConfirmDialogViewModel), null, null),
                            null) as ConfirmDialogViewModel;
                // If the dialog view model cannot be created, the download message is dropped and
                // never reaches next.
                if (confirmVm == null)
                {
                    return;
                }

                const string messageText =
                    "Would you like to be permanently signed in for a true offline experience? You still have the option of signing out at a later stage.";
                const string headerText = "Download Borehole";
                confirmVm.ConfigureAsMessageBox(
                    headerText,
                    messageText,
                    configuration: new DialogConfiguration
                    {
                        AcceptText = "STAY SIGNED IN",
                        RejectText = "CANCEL",
                        OnAccepted = () =>
                        {
                            // The flag is set before the message is dispatched again, so the
                            // repeated download request passes this gate and reaches the normal
                            // path below.
                            _tokenStore.PersistToken = true;
                            store.Dispatch(message);
                        }
                    });
                // The original message is not forwarded now. It is dispatched again only from
                // OnAccepted, so a rejection ends the request.
                downloadBoreholeAction.ViewModel.ShowDialog(confirmVm);
                return;
            }

            // Outstanding job ids are read before next, so the reducers have not yet processed the
            // cancel when the jobs are looked up and cancelled in the job manager.
            if (message.MessageType == nameof(CancelBoreholeDownloadAction))
            {
                var cancelAction = message.To<CancelBoreholeDownloadAction>();
                var downloadState = store.State.DownloadState;
                var downloadBoreholeState = downloadState.BoreholeDownloads?[cancelAction.BoreholeId];
                if (downloadBoreholeState != null)
                {
                    _jobManager.CancelJobsById(downloadBoreholeState.OutstandingJobs);
                }
            }

            // Forwarding comes before the switch, so each case below reads state already updated
            // by the reducers for this same message.
            next(message);

            switch (message.MessageType)
            {
                case nameof(DownloadBoreholeAction<AppState>):
                    {
                        var downloadAction = message.To<DownloadBoreholeAction<AppState>>();
                        StartBoreholeDownload(store, downloadAction.ProjectId, downloadAction.BoreholeId);
                        break;
                    }
                // A missing borehole throws. A borehole whose status is no longer Downloading is
                // ignored. A download already at the DownloadingFiles step is left alone, so the
                // file jobs are not scheduled a second time.
                case nameof(FetchBoreholeDetailsSuccess):
                    {
                        var boreholeUpdated = message.To<FetchBoreholeDetailsSuccess>();
                        var boreholeState = AppStateSelectors.GetBoreholeState(store.State, boreholeUpdated.ProjectId,
                            boreholeUpdated.BoreholeId);
                        if (boreholeState == null)
                        {
                            throw new ArgumentException("No borehole exists with id " + boreholeUpdated.BoreholeId);
                        }
                        if (boreholeState.Status != BoreholeStatus.Downloading)
                        {
                            break;
                        }
                        var downloadState = store.State.DownloadState;
                        var boreholeDownloadState = downloadState.BoreholeDownloads?[boreholeUpdated.BoreholeId];
                        if (boreholeDownloadState != null && boreholeDownloadState.Step ==
                            BoreholeDownloadState.DownloadStep.DownloadingFiles)
                        {
                            break;
                        }
                        ContinueAfterBoreholeDataDownload(store, boreholeUpdated.ProjectId, boreholeState);
                        break;
                    }
                // Same guards as the details case. A finished fetch of annotation groups moves the
                // chain on to its next missing piece.
                case nameof(FetchAnnotationGroupsForBoreholeSucceeded):
                    {
                        var annotationBoreholeUpdated = message.To<FetchAnnotationGroupsForBoreholeSucceeded>();
                        var boreholeState = AppStateSelectors.GetBoreholeState(store.State,
                            annotationBoreholeUpdated.ProjectId,
                            annotationBoreholeUpdated.BoreholeId);
                        if (boreholeState == null)
                        {
                            throw new ArgumentException("No borehole exists with id " + annotationBoreholeUpdated.BoreholeId);
                        }

                        if (boreholeState.Status != BoreholeStatus.Downloading)
                        {
                            break;
                        }

                        var groupsDownloadState = store.State.DownloadState.BoreholeDownloads?[annotationBoreholeUpdated.BoreholeId];
                        if (groupsDownloadState != null && groupsDownloadState.Step ==
                            BoreholeDownloadState.DownloadStep.DownloadingFiles)
                        {
                            break;
                        }
                        ContinueAfterBoreholeDataDownload(store, annotationBoreholeUpdated.ProjectId, boreholeState);
                        break;
                    }
                // Same guards again. Finished annotation instances move the chain on, normally to
                // the box data.
                case nameof(FetchBoreholeAnnotationInstancesSucceeded):
                    {
                        var annotationBoreholeUpdated = message.To<FetchBoreholeAnnotationInstancesSucceeded>();
                        var boreholeState = AppStateSelectors.GetBoreholeState(store.State,
                            annotationBoreholeUpdated.ProjectId,
                            annotationBoreholeUpdated.BoreholeId);
                        if (boreholeState == null)
                        {
                            throw new ArgumentException("No borehole exists with id " + annotationBoreholeUpdated.BoreholeId);
                        }

                        if (boreholeState.Status != BoreholeStatus.Downloading)
                        {
                            break;
                        }
                        var downloadState = store.State.DownloadState;
                        var boreholeDownloadState = downloadState.BoreholeDownloads?[annotationBoreholeUpdated.BoreholeId];
                        if (boreholeDownloadState != null && boreholeDownloadState.Step ==
                            BoreholeDownloadState.DownloadStep.DownloadingFiles)
                        {
                            break;
                        }
                        ContinueAfterBoreholeDataDownload(store, annotationBoreholeUpdated.ProjectId, boreholeState);
                        break;
                    }
                // Box data was the last piece that ContinueAfterBoreholeDataDownload requests, so
                // this case goes straight to mosaics and file jobs. Unlike the cases above, it
                // does not check whether the step is already DownloadingFiles.
                case nameof(FetchBoreholeBoxDataCompleted):
                    {
                        var fetchBoxesCompleted = message.To<FetchBoreholeBoxDataCompleted>();
                        var boreholeState = AppStateSelectors.GetBoreholeState(store.State, fetchBoxesCompleted.ProjectId,
                            fetchBoxesCompleted.BoreholeId);

                        if (boreholeState == null)
                        {
                            throw new ArgumentException("No borehole exists with id " + fetchBoxesCompleted.BoreholeId);
                        }

                        if (boreholeState.Status != BoreholeStatus.Downloading)
                        {
                            break;
                        }

                        StartMosaicDownloads(store, boreholeState);
                        ScheduleJobsForBoreholeFiles(store, fetchBoxesCompleted.ProjectId, boreholeState._id);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on every state change. For example, two entries at step Done produce two
        /// DownloadBoreholeCompleted messages, and this repeats on each later change while those
        /// entries stay at Done. Any exception from the scan or the dispatches is caught and
        /// dropped.
        /// </summary>
        private static void StateChanged(IStore<AppState> store, AppState appState)
        {
            try
            {
                var boreholeDownloadStates = appState.DownloadState.BoreholeDownloads?.Values
                    .Where(x => x.Step == BoreholeDownloadState.DownloadStep.Done).ToList();
                if (boreholeDownloadStates == null)
                {
                    return;
                }
                foreach (var downloadState in boreholeDownloadStates)
                {
                    store.Dispatch(new DownloadBoreholeCompleted(downloadState.BoreholeId));
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Finds the first missing piece in a fixed order: annotation groups, annotation instances,
        /// box data. It dispatches the request for that piece and returns. The matching success
        /// message in Handle calls this method again, until everything is present and the mosaics
        /// and file jobs start.
        /// </summary>
        private void ContinueAfterBoreholeDataDownload(IStore<AppState> store, string projectId,
            BoreholeState boreholeState)
        {
            // A project or borehole with no annotation entry skips both annotation steps and goes
            // straight to the box data check.
            var projectAnnotationState = store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(projectId)
                ? store.State.AnnotationState.ProjectAnnotationStates[projectId]
                : null;

            if (projectAnnotationState != null &&
                projectAnnotationState.BoreholeAnnotationStates.ContainsKey(boreholeState._id))
            {
                BoreholeAnnotationState boreholeAnnotationState =
                    projectAnnotationState.BoreholeAnnotationStates[boreholeState._id];
                if (!boreholeAnnotationState.Downloaded())
                {
                    store.Dispatch(new FetchAnnotationGroupsForBoreholeAction(
                        projectId,
                        boreholeState._id));
                    return;
                }

                // Instances are fetched again if they were never downloaded or if the groups were
                // updated after them. If a fetch is already running, no second request is sent,
                // but the method still returns and waits for it.
                if (!boreholeAnnotationState.InstanceData.Downloaded() ||
                    boreholeAnnotationState.LastUpdated > boreholeAnnotationState.InstanceData.LastUpdated)
                {
                    if (!boreholeAnnotationState.InstanceData.IsFetching)
                    {
                        store.Dispatch(new DownloadBoreholeAnnotationInstancesAction(
                            projectId,
                            boreholeState._id));
                    }

                    return;
                }
            }

            if (!boreholeState.BoxesHasData)
            {
                // Only boxes with a null LastUpdated are requested. Boxes already fetched are left
                // out.
                store.Dispatch(
                    new DownloadBoreholeBoxDataAction(projectId, boreholeState._id,
                        boreholeState.Boxes.Values.Where(x => x.LastUpdated == null).Select(x => x._id)));
                return;
            }

            StartMosaicDownloads(store, boreholeState);
            ScheduleJobsForBoreholeFiles(store, projectId, boreholeState._id);
        }

        /// <summary>
        /// Gathers one mosaic download for every subsection of every section of every sensor,
        /// skipping those already fetching. They run one at a time, wrapped in start and done
        /// messages for the borehole. The wrapper is dispatched even when the list is empty.
        /// </summary>
        private void StartMosaicDownloads(IStore<AppState> store, BoreholeState boreholeState)
        {
            var actions = new List<DownloadMosaicImage>();

            foreach (var sensor in boreholeState.ImageProducts.Sensors)
            {
                foreach (var section in sensor.Sections)
                {
                    foreach (var subSection in section.SubSections)
                    {
                        var action = CreateDownloadMosaicImageMessage(subSection, boreholeState, store.Dispatch);
                        if (action != null)
                        {
                            actions.Add(action);
                        }
                    }
                }
            }

            store.Dispatch(new ExecuteOneAfterAnotherAsync<AppState>(actions,
                new StartDownloadingMosaicsForBorehole(boreholeState._id),
                new DoneDownloadingMosaicsForBorehole(boreholeState._id)));
        }

        private DownloadMosaicImage CreateDownloadMosaicImageMessage(
            ImageProductSubSection product, BoreholeState boreholeState, Action<Message> dispatch)
        {
            if (boreholeState == null)
            {
                return null;
            }

            // The mosaic entry is looked up by the subsection's UniqueId. Its ModifiedDate is
            // passed on to the download message.
            var mosaicDownload = boreholeState.ImageProducts.MosaicImageFor(product.UniqueId);
            if (mosaicDownload.IsFetching)
            {
                return null;
            }

            return new DownloadMosaicImage(boreholeState._id, product, Mvx.Resolve<IImageProductDownloader>(), mosaicDownload.ModifiedDate);
        }

        /// <summary>
        /// Builds one job per file still missing and dispatches a started or queued message for
        /// each. Each job's JobsDone dispatches its completion message. All jobs are then handed to
        /// the job manager together. The borehole is read fresh from the state by id alone. A
        /// missing borehole throws.
        /// </summary>
        private void ScheduleJobsForBoreholeFiles(IStore<AppState> store, string projectId, string boreholeId)
        {
            var boreholeState = AppStateSelectors.GetBoreholeState(store.State, boreholeId);
            if (boreholeState == null)
            {
                throw new ArgumentException("No borehole exists with id " + boreholeId);
            }

            var jobs = new List<IJob>();

            // Create jobs for all reports that are not the latest on this device

            if (boreholeState.Reports.Categories != null)
            {
                foreach (var category in boreholeState.Reports.Categories)
                {
                    foreach (var boreholeReportType in category.Reports)
                    {
                        // Only the report type's smallest interval is downloaded. Report types
                        // without one are skipped.
                        var interval = boreholeReportType.SmallestInterval;
                        if (interval == null)
                        {
                            continue;
                        }
                        foreach (var report in interval.ReportFileGroups)
                        {
                            // With no DownloadStatuses recorded, every report file group is
                            // downloaded. Otherwise a group is skipped when its recorded
                            // LastUpdated equals its ModifiedDate.
                            if (boreholeState.Reports.DownloadStatuses != null)
                            {
                                ReportFileStatus status;
                                boreholeState.Reports.DownloadStatuses.TryGetValue(report.UniqueId, out status);
                                if (status.LastUpdated == report.ModifiedDate)
                                {
                                    continue;
                                }
                            }
                            var downloadReportJob = new DownloadReportJob(_reportRetriever, report.AsFileKey);
                            downloadReportJob.JobsDone += (o, e) =>
                                store.Dispatch(new DownloadReportCompleted(boreholeId, downloadReportJob));
                            jobs.Add(downloadReportJob);
                            // The started message is sent now, but the job reaches the job manager
                            // only later, in the background task at the end.
                            store.Dispatch(new DownloadReportStarted(boreholeId, downloadReportJob));
                        }
                    }
                }
            }

            foreach (var box in boreholeState.Boxes)
            {
                // Add jobs for the spectral image and data products

                foreach (var product in box.Value.ClassGroups)
                {
                    // Only class groups not yet downloaded get a spectral job. Each job's
                    // completion is reported against its box.
                    if (!product.Value.Downloaded())
                    {
                        // Schedule job
                        var spectralJob = new DownloadSpectralDataForClassGroup(_spectralFileRetriever,
                            box.Value._id, product.Value);
                        spectralJob.JobsDone += (o, e)
                            => store.Dispatch(new BoxDownloadJobCompleted(projectId, boreholeId, box.Value._id,
                                spectralJob, null));
                        jobs.Add(spectralJob);

                        // Record new status
                        store.Dispatch(new DownloadSpectralDataStarted(projectId, boreholeId,
                            box.Key, product.Value, spectralJob));
                    }
                }

                // Add jobs for image products for Normal and HD images
                foreach (var sensor in boreholeState.ImageProducts.Sensors)
                {
                    foreach (var section in sensor.Sections)
                    {
                        foreach (var subSection in section.SubSections)
                        {
                            // The default value stands in when the box has no BoxProducts or no
                            // entry for this subsection. Its Normal is then false and its HdId
                            // empty, so both image jobs are queued, the HD one only if the
                            // subsection has an HD product id.
                            BoxProduct boxProducts = default(BoxProduct);
                            box.Value.BoxProducts?.TryGetValue(subSection.UniqueId, out boxProducts);
                            // The image loops run for every box against every subsection of the
                            // borehole. For example, 3 boxes and 4 subsections with nothing
                            // downloaded give 12 normal-image jobs.
                            if (!boxProducts.Normal)
                            {
                                var normalJob = new DownloadNormalImage(subSection,
                                    _fileProvider, box.Value._id);
                                normalJob.ToBackground();
                                normalJob.JobsDone += (o, e) =>
                                    store.Dispatch(new BoxDownloadJobCompleted(projectId, boreholeId,
                                        box.Value._id, normalJob, null));
                                store.Dispatch(new BoxDownloadJobQueued(boreholeId, box.Value._id, normalJob, null));

                                jobs.Add(normalJob);
                            }
                            // An HD job needs an HD product id on the subsection and no HD id yet
                            // recorded for this box.
                            if (!string.IsNullOrWhiteSpace(subSection.HdProductId) &&
                                string.IsNullOrEmpty(boxProducts.HdId))
                            {
                                var hdJob = new DownloadHdImage(subSection, _fileProvider, box.Value._id);
                                hdJob.ToBackground();
                                hdJob.JobsDone += (o, e) =>
                                    store.Dispatch(new BoxDownloadJobCompleted(projectId, boreholeId,
                                        box.Value._id, hdJob, null));
                                store.Dispatch(new BoxDownloadJobQueued(boreholeId, box.Value._id, hdJob, null));

                                jobs.Add(hdJob);
                            }

                        }
                    }
                }
            }
            // With nothing left to fetch, the borehole is marked complete at once and no task is
            // started.
            if (jobs.Count == 0)
            {
                store.Dispatch(new DownloadBoreholeCompleted(boreholeId));
                return;
            }
            // The job ids are recorded before the jobs are added. A later
            // CancelBoreholeDownloadAction reads these outstanding ids.
            store.Dispatch(new JobsToDownloadForBorehole(boreholeId, jobs.Select(x => x.Id)));
            // The jobs are added on the default task scheduler, not on the calling thread.
            // ShouldReprioritize is off while the batch is added and turned back on after the last
            // job.
            new System.Threading.Tasks.Task(() =>
            {
                _jobManager.ShouldReprioritize = false;
                foreach (var job in jobs)
                {
                    _jobManager.AddJob(job);
                }
                _jobManager.ShouldReprioritize = true;
            }).Start(System.Threading.Tasks.TaskScheduler.Default);
        }
    }
}
