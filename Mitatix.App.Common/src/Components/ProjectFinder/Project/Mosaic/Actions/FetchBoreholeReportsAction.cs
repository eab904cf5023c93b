using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions
{
    public class FetchBoreholeReportsAction : AsyncAction<AppState>
    {
        public const string Type = "FetchBoreholeReports";
        /// <summary>
        /// One semaphore per borehole id, shared by every instance and kept for the life of the
        /// process; entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _semaphores = new ConcurrentDictionary<string, SemaphoreSlim>();

        private readonly IBoreholeProductReadModel _boreholeProductReadModel;
        private readonly string _boreholeId;
        private readonly Action _callback;

        public FetchBoreholeReportsAction(string boreholeId,
            IBoreholeProductReadModel boreholeProductRead, 
            Action callback = null) : base(Type)
        {
            _boreholeId = boreholeId;
            _boreholeProductReadModel = boreholeProductRead;
            _callback = callback;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return FetchReports(dispatch, _boreholeId, _boreholeProductReadModel, _callback);
        }

        /// <summary>
        /// Returns the exception when the fetch fails, and null on success, on a not-found result,
        /// or when another fetch for the same borehole is already running.
        /// </summary>
        public static async Task<Exception> FetchReports(Action<Message> dispatch,
            string boreholeId, 
            IBoreholeProductReadModel boreholeProductReadModel, 
            Action callback = null)
        {

            // maintain a semaphore for each borehole to prevent
            // requesting its reports multiple times at once.
            // if we're already getting the reports, we dont need to get them again,
            // because we can assume who ever was requesting them will
            // do everything necessary to display them.
            var semaphoreSlim = _semaphores.GetOrAdd(boreholeId, _ => new SemaphoreSlim(1, 1));
            // A zero timeout makes this a try-lock, so a second concurrent request returns at once
            // without dispatching anything.
            if (!await semaphoreSlim.WaitAsync(0))
            {
                // we failed to acquire the lock so dont fetch the reports
                // and don't report an error
                return null;
            }

            // we have the lock.
            try
            {
                dispatch(new FetchBoreholeReportsStarted(boreholeId));

                try
                {
                    var reports = await boreholeProductReadModel.GetReportsForBorehole(boreholeId);
                    dispatch(new FetchBoreholeReportsSuccess(boreholeId, reports, DateTime.Now));
                }
                catch (HttpNotFound)
                {
                    dispatch(new FetchBoreholeReportsSuccess(boreholeId, new BoreholeReportProductModel(), DateTime.Now));
                }
                catch (Exception exception)
                {
                    dispatch(new FetchBoreholeReportsFailed(boreholeId, exception));
                    return exception;
                }
                // The callback runs only after a Success, never after a failure or a skipped
                // fetch.
                callback?.Invoke();
                return null;
            }
            finally
            {
                // we acquired the semaphore (wait returned true)
                // so we need to release it.
                semaphoreSlim.Release();
            }
        }
    }
}
