/*
 * Extends the priority job manager to track progress for upload and download batches and to tune
 * the worker count from download speed. AddJob records whether each job is an upload and hooks its
 * JobsDone event. Job_JobsDone and CancelJobsById advance separate counters, publish percentage
 * messages and reset a batch when it ends. Separately, each FileDownloaded message updates a
 * rolling window of recent downloads under _lock, which decides whether to add or remove a worker
 * and whether to publish a slow or normal message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using MvvmCross.Plugins.Messenger;
using Mitatix.App.Common.MvxMessages;
using IXTADOR.Shared.Services.JobManager.Workers;

namespace Mitatix.App.Common.Services
{
    public class DynamicJobManager : PriorityJobManager, IJobManager
    {
        /// <summary>
        /// MinWorkers is both the floor when removing workers and the size of the rolling download
        /// window.
        /// </summary>
        private const int MinWorkers = 10;
        private const int MaxWorkers = 30;

        private readonly MvxSubscriptionToken _subscription;
        private readonly IMvxMessenger _messenger;

        readonly object _lock = new object();
        readonly List<FileDownloaded> _fileDownloads = new List<FileDownloaded>();
        int _previousSlowDownload;
        DateTime _lastDownloadSuccess = DateTime.Now;

        /// <summary>
        /// Maps a job id to whether it is an upload. Entries are removed on completion or cancel,
        /// and any id missing from the map is counted as a download.
        /// </summary>
        private readonly Dictionary<Guid, bool> _isUploadJob = new Dictionary<Guid, bool>();
        private readonly List<IJob> _failedUploadJobsList = new List<IJob>();
        private readonly List<IJob> _failedJobs = new List<IJob>();
        /// <summary>
        /// Kept as a double so completedJobs / jobCount is floating-point division: 3 done of 4
        /// gives 0.75, published as 75.
        /// </summary>
        private double jobCount;
        private int completedJobs;
        private int failedJobs;

        private double _uploadJobCount;
        private int _completedUploadJobs;
        private int _failedUploadJobs;

        public DynamicJobManager(TaskScheduler taskScheduler, IMvxMessenger messenger) : base(taskScheduler)
        {
            _messenger = messenger;
            _subscription = messenger.Subscribe<FileDownloaded>(DeliveryAction);
        }

        /// <summary>
        /// Because the class lists IJobManager again, calls through that interface reach this
        /// method. A call through a PriorityJobManager reference reaches the base method and skips
        /// the counting.
        /// </summary>
        public new void AddJob(IJob job)
        {
            if (job is IUploadJob)
                _uploadJobCount++;
            else
                jobCount++;
            _isUploadJob[job.Id] = job is IUploadJob;
            job.JobsDone += Job_JobsDone;
            base.AddJob(job);
        }

        private void Job_JobsDone(object sender, EventArgs e)
        {
            IJob job = sender as IJob;
            bool isUploadJob = false;
            if (job != null && _isUploadJob.ContainsKey(job.Id) && _isUploadJob[job.Id])
            {
                isUploadJob = true;
            }
            if (job != null)
            {
                _isUploadJob.Remove(job.Id);
            }
            if (isUploadJob)
            {
                _completedUploadJobs++;
                if (job.Exception != null)
                {
                    _failedUploadJobs++;
                    _failedUploadJobsList.Add(job);
                }
                // Example: with 4 uploads added, the third completion publishes 75. The fourth
                // fails this test, so CompleteUploads publishes 100 and zeroes the counters.
                if (_uploadJobCount > _completedUploadJobs)
                {
                    _messenger.Publish(new UploadProgress(this, _completedUploadJobs / _uploadJobCount * 100));
                    return;
                }
                CompleteUploads();
                return;
            }
            completedJobs++;
            if (job?.Exception != null)
            {
                failedJobs++;
                _failedJobs.Add(job);
            }
            if (jobCount > completedJobs)
            {
                _messenger.Publish(new DownloadProgress(this, completedJobs / jobCount * 100));
                return;
            }
            CompleteDownloads();
        }

        /// <summary>Publishes 100 and resets the upload counters so the next batch starts from zero.</summary>
        private void CompleteUploads()
        {
            _uploadJobCount = 0;
            _completedUploadJobs = 0;
            _failedUploadJobs = 0;
            _failedUploadJobsList.Clear();
            _messenger.Publish(new UploadProgress(this, 100));
        }

        /// <summary>Publishes 100 and resets the download counters so the next batch starts from zero.</summary>
        private void CompleteDownloads()
        {
            jobCount = 0;
            completedJobs = 0;
            failedJobs = 0;
            _failedJobs.Clear();
            _messenger.Publish(new DownloadProgress(this, 100));
        }

        /// <summary>
        /// Cancelled ids count as completed so the batch can still reach its total. The base cancel
        /// runs only after the counters are settled.
        /// </summary>
        public new void CancelJobsById(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                if (_isUploadJob.ContainsKey(id) && _isUploadJob[id])
                {
                    _completedUploadJobs++;
                }
                else
                {
                    completedJobs++;
                }
                _isUploadJob.Remove(id);
            }
            // The > 0 guard keeps a batch with nothing counted from completing and publishing 100.
            if (_completedUploadJobs > 0 && _completedUploadJobs >= _uploadJobCount)
            {
                CompleteUploads();
            }
            if (completedJobs > 0 && completedJobs >= jobCount)
            {
                CompleteDownloads();
            }
            base.CancelJobsById(ids);
        }

        void DeliveryAction(FileDownloaded fileDownloaded)
        {
            // A gap of over a minute since the previous message drops the pool back to MinWorkers
            // and empties the window before this download is recorded.
            var timeSinceLastSuccessfulDownload = DateTime.Now - _lastDownloadSuccess;

            if (timeSinceLastSuccessfulDownload.TotalMinutes > 1)
                ResetWorkers();

            _lastDownloadSuccess = DateTime.Now;

            int slowDownloads;
            lock (_lock)
            {
                _fileDownloads.Add(fileDownloaded);
                while (_fileDownloads.Count > MinWorkers)
                    _fileDownloads.RemoveAt(0);

                slowDownloads = _fileDownloads.Count(IsSlow);

                // More slow downloads than at the previous message removes one worker. A window
                // with none slow may add one. Otherwise the pool is unchanged.
                if (slowDownloads > _previousSlowDownload)
                    RemoveWorkerIfAllowed();
                else if (slowDownloads == 0)
                    AddWorkers();

                _previousSlowDownload = slowDownloads;
            }

            // Example: 3 slow of 10 gives 0.3, so the slow message goes out, while 2 of 10 gives
            // the normal one. The cast avoids integer division.
            if (slowDownloads / (double)_fileDownloads.Count >= 0.3)
                _messenger.Publish(new SlowDownloadMessage(this));
            else
                _messenger.Publish(new NormalDownloadMessage(this));

        }

        /// <summary>
        /// Size is treated as bytes. Under 100,000 a file is slow above 5 s, under 1,000,000 above
        /// 10 s, and larger files below 100 KiB/s. Example: 2,048,000 bytes in 25 s is 80 KiB/s, so
        /// slow.
        /// </summary>
        bool IsSlow(FileDownloaded fileDownloaded)
        {
            if (fileDownloaded.Size < 100 * 1000)
            {
                return fileDownloaded.DownloadDuration.TotalSeconds > 5;
            }
            if (fileDownloaded.Size < 1000 * 1000)
            {
                return fileDownloaded.DownloadDuration.TotalSeconds > 10;
            }

            var rate = fileDownloaded.Size / fileDownloaded.DownloadDuration.TotalSeconds / 1024; // KiloBytes/s
            return rate < 100;
        }

        private void AddWorkers()
        {
            // A worker is added only when every worker holds an unfinished job and the count is
            // below MaxWorkers.
            if (Workers.Any(x => x.Job == null || x.Job.Status == JobStatus.Done))
                return;
            if (Workers.Count() >= MaxWorkers)
                return;

            AddWorker();
        }

        private void ResetWorkers()
        {
            // After trimming to MinWorkers, the window is emptied so the slow count restarts from
            // new samples.
            while (Workers.Count() > MinWorkers)
                RemoveWorker();

            lock (_lock)
            {
                _fileDownloads.Clear();
            }
        }

        private void RemoveWorkerIfAllowed()
        {
            if (Workers.Count() > MinWorkers)
            {
                RemoveWorker();
            }
        }
    }
}
