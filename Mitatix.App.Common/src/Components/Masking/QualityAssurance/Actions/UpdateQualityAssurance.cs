/*
 * Async store action that refreshes a borehole's quality-control metadata after an override on one
 * box and sensor, then reports the override as updated. Execute looks up the box in state to get
 * its project and borehole. It then runs the fetch under a static semaphore shared by all
 * instances and dispatches UpdateQualityAssuranceSuccess once that call returns. The fetch is
 * throttled per borehole through a static table and reports its progress with started, success or
 * failed messages.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services;
using MvvmCross.Platform;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Messages;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class UpdateQualityAssurance : AsyncAction<AppState>
    {
        /// <summary>
        /// The initial count is 1, so only one fetch runs at a time across every instance of this
        /// action.
        /// </summary>
        private static readonly Semaphore mutex = new Semaphore(1, 8);

        public const string Type = nameof(UpdateQualityAssurance);
        public DateTime Time { get; } = DateTime.Now;

        public OverrideQaqcDataObject OverrideObject { get; }

        public string BoxId { get; }

        public Sensor Sensor { get; }

        private IQualityStore _qualityStore;

        public UpdateQualityAssurance(string boxId, Sensor sensorId, OverrideQaqcDataObject overrideObject) : base(Type)
        {
            BoxId = boxId;
            Sensor = sensorId;
            OverrideObject = overrideObject;
            // Resolved from the MvvmCross container at construction, so IQualityStore must be
            // registered before the action is created.
            _qualityStore = Mvx.Resolve<IQualityStore>();
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var selectedBox = AppStateSelectors.GetAdressable(getState(), BoxId);
                // If the box is not found in state, nothing is fetched or dispatched.
                if (selectedBox != null)
                {
                    var projectId = selectedBox.Project._id;
                    var boreholeId = selectedBox.Borehole._id;
                    var boxId = BoxId;
                    try
                    {
                        await MutexCall(
                            async () =>
                            {
                                await FetchQualityAssurance(dispatch, projectId, boreholeId, cancellationToken);
                            });

                        // Dispatched after MutexCall returns, whether the fetch ran, was
                        // throttled, or the semaphore was not acquired in time.
                        dispatch(new UpdateQualityAssuranceSuccess(projectId, boreholeId, boxId, Sensor, OverrideObject));
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private async Task<bool> MutexCall(Func<Task> func)
        {
            try
            {
                // Waits at most 200 ms; on timeout, func never runs and false is returned.
                if (!mutex.WaitOne((int)TimeSpan.FromMilliseconds(200).TotalMilliseconds))
                {
                    return false;
                }
                try
                {
                    await func();

                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    // Reached only after a successful wait, and runs whether func completes or
                    // throws.
                    mutex.Release();
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps a borehole id to the earliest UTC time at which its next fetch may start.
        /// </summary>
        private static Dictionary<string, DateTime> LastFetch = new Dictionary<string, DateTime>();
        private static readonly TimeSpan FetchInterval = TimeSpan.FromSeconds(30);

        private async Task FetchQualityAssurance(Action<Message> dispatch, string projectId, string boreholeId, CancellationToken cancellationToken)
        {
            try
            {
                // For example, a first call at 10:00:00 stores 10:00:30 and fetches, a call at
                // 10:00:20 returns at once, and a call at 10:00:31 stores 10:01:01 and fetches.
                if (LastFetch.TryGetValue(boreholeId, out var nextFetch))
                {
                    if (DateTime.UtcNow < nextFetch)
                    {
                        return;
                    }
                    else
                    {
                        // The deadline moves before the request runs, so a failed fetch still
                        // blocks retries for the next 30 seconds.
                        LastFetch[boreholeId] = DateTime.UtcNow + FetchInterval;
                    }
                }
                else
                {
                    nextFetch = DateTime.UtcNow + FetchInterval;
                    LastFetch.Add(boreholeId, nextFetch);
                }

                dispatch(new FetchBoreholeQualityAssuranceStarted(projectId, boreholeId));
                // The first await gets the borehole's quality object, and the second gets its
                // metadata.
                var qaqc = await (await _qualityStore.GetBoreholeQAQC(projectId, boreholeId, cancellationToken))
                    .GetQAQCMetaData(cancellationToken);

                dispatch(new FetchBoreholeQualityAssuranceSuccess(projectId, boreholeId, qaqc, DateTime.Now));
            }
            catch (Exception e)
            {
                // Request errors are reported as a message and not rethrown, so MutexCall sees a
                // normal completion.
                dispatch(new FetchBoreholeQualityAssuranceFailed(projectId, boreholeId, e));
            }
        }
    }
}
