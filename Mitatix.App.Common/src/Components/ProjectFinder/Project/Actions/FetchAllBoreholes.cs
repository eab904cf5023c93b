/*
 * Downloads boreholes and borehole groups for those of the given projects whose borehole data is
 * missing or older than seven days. Execute picks the projects with GetProjectsToDownload and
 * queues two tasks per project, one per data kind. It then runs them in batches of up to eight
 * concurrent calls through ProcessDownloadTask. Failed tasks wait in a retry queue that is fed
 * back only once the main queue is empty. Progress is reported by dispatching
 * FetchAllBoreholesStarted, FetchBoreholesMaxRetriesReached for tasks that keep failing, and
 * FetchAllBoreholesDone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    using Project = IXTADOR.Shared.Services.ClientResources.DataTransferObjects.Project;

    public class FetchAllBoreholes : AsyncAction<AppState>
    {
        public const string Type = "FetchAllBoreholes";
        private readonly IList<Project> _projects;
        private readonly IBoreholeGroupReadModel _boreholeGroupReadModel;
        private readonly IBoreholeReadModel _boreholeReadModel;
        /// <summary>
        /// A task can run at most four times. Each failure with RetryCount 0, 1 or 2 bumps the
        /// count and requeues the task, and a failure at count 3 gives up.
        /// </summary>
        private const int MaxRetryAttempts = 3;

        /// <summary>
        /// The same instance is requeued on failure, so RetryCount accumulates across attempts.
        /// </summary>
        private class DownloadTask
        {
            public string ProjectId { get; set; }
            public DownloadTaskType Type { get; set; }
            public int RetryCount { get; set; }
        }

        private class DownloadResult
        {
            public DownloadTask Task { get; set; }
            public bool Success { get; set; }
        }

        private enum DownloadTaskType
        {
            BoreholeGroups,
            Boreholes
        }

        public FetchAllBoreholes(IList<Project> projects, IBoreholeReadModel boreholeReadModel, IBoreholeGroupReadModel boreholeGroupReadModel) : base(Type)
        {
            _projects = projects;
            _boreholeGroupReadModel = boreholeGroupReadModel;
            _boreholeReadModel = boreholeReadModel;
        }

        /// <summary>
        /// A project is selected when it has state in ProjectsById and either has no boreholes or
        /// has at least one fetched before the cutoff. Projects without state are skipped. For
        /// example, if today is the 10th, a borehole last fetched on the 2nd is older than the
        /// cutoff of the 3rd, so its project is downloaded again.
        /// </summary>
        private List<Project> GetProjectsToDownload(Func<AppState> getState)
        {
            var state = getState();
            var projectsToDownload = new List<Project>();
            // The cutoff uses local time, so LastFetchDate is compared as a local timestamp.
            var freshDate = DateTime.Now.AddDays(-7);

            foreach (var p in _projects)
            {
                var projectState = state.Projects?.ProjectsById?[p._id];
                if (projectState == null)
                    continue;

                var boreholes = projectState.Boreholes.Values;

                if (boreholes != null && boreholes.Any() &&
                    boreholes.Any(x => x.LastFetchDate < freshDate) == false)
                    continue;

                projectsToDownload.Add(p);
            }

            return projectsToDownload;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var projectsToDownload = GetProjectsToDownload(getState);
            
            // With nothing to fetch, neither Started nor Done is dispatched.
            if (projectsToDownload.Count == 0)
                return;
            
            dispatch(new FetchAllBoreholesStarted(projectsToDownload.Count));
            
            var initialTasks = new ConcurrentQueue<DownloadTask>();
            var retryQueue = new ConcurrentQueue<DownloadTask>();
            
            foreach (var project in projectsToDownload)
            {
                initialTasks.Enqueue(new DownloadTask { ProjectId = project._id, Type = DownloadTaskType.BoreholeGroups });
                initialTasks.Enqueue(new DownloadTask { ProjectId = project._id, Type = DownloadTaskType.Boreholes });
            }

            while (!initialTasks.IsEmpty || !retryQueue.IsEmpty)
            {
                // Move retry tasks back to main queue if main queue is empty
                if (initialTasks.IsEmpty && !retryQueue.IsEmpty)
                {
                    while (retryQueue.TryDequeue(out var retryTask))
                    {
                        initialTasks.Enqueue(retryTask);
                    }
                }

                // Get current batch of tasks (up to 8)
                var currentTasks = new List<Task<DownloadResult>>();
                // Calling ProcessDownloadTask starts the download right away, so up to eight
                // downloads run at the same time.
                for (int i = 0; i < 8 && !initialTasks.IsEmpty; i++)
                {
                    if (initialTasks.TryDequeue(out var task))
                    {
                        currentTasks.Add(ProcessDownloadTask(task, dispatch, getState, cancellationToken));
                    }
                }

                if (currentTasks.Count == 0)
                    break;

                // The whole batch is awaited before the next batch starts, so one slow download
                // delays all later tasks. Exceptions are caught inside ProcessDownloadTask, so
                // WhenAll yields a result for every task.
                var results = await Task.WhenAll(currentTasks);
                
                foreach (var result in results)
                {
                    if (!result.Success)
                    {
                        if (result.Task.RetryCount < MaxRetryAttempts)
                        {
                            result.Task.RetryCount++;
                            retryQueue.Enqueue(result.Task);
                        }
                        else
                        {
                            dispatch(new FetchBoreholesMaxRetriesReached(result.Task.ProjectId));
                        }
                    }
                }

                // Cancellation is checked only between batches. Tasks still queued are dropped,
                // and Done is still dispatched.
                if (cancellationToken.IsCancellationRequested)
                    break;
            }

            dispatch(new FetchAllBoreholesDone());
        }

        /// <summary>
        /// A null result means the task type matched neither branch. Both null and false count as
        /// failure, and so does any exception, including one caused by cancellation.
        /// </summary>
        private async Task<DownloadResult> ProcessDownloadTask(
            DownloadTask task, 
            Action<Message> dispatch, 
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            bool? success = null;

            try
            {
                if (task.Type == DownloadTaskType.BoreholeGroups)
                {
                    success = await FetchBoreholeGroups.Run(dispatch, getState, cancellationToken, task.ProjectId, _boreholeGroupReadModel);
                }
                else if (task.Type == DownloadTaskType.Boreholes)
                {
                    success = await FetchBoreholes.Run(dispatch, getState, cancellationToken, task.ProjectId, _boreholeReadModel);
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return new DownloadResult { Task = task, Success = success == true };
        }
    }

    /// <summary>
    /// Dispatched once per task that fails its last attempt, so one project can produce two of
    /// these, one for groups and one for boreholes.
    /// </summary>
    public class FetchBoreholesMaxRetriesReached : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholesMaxRetriesReached";
        public string ProjectId { get; }
        
        /// <summary>
        /// The message's base type is the Type constant declared above.
        /// </summary>
        public FetchBoreholesMaxRetriesReached(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
