/*
 * Runs a download for one image product subsection as a job-manager job. Both constructors pass
 * the job manager the same static Execute delegate, which casts the job back to this type and
 * awaits the subclass's Run. Subclasses report their result through FilePath and DateModified,
 * which only they can set. The To methods switch the job between High, Normal and Background
 * priority.
 */
using System;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager.Jobs;

using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs
{
    public abstract class BaseFileDownloadJob : Job
    {
        public ImageProductSubSection Product { get; protected set; }
        public string FilePath { get; protected set; }
        public DateTime? DateModified { get; protected set; }

        protected BaseFileDownloadJob(ImageProductSubSection product, JobPriority priority, JobType type)
            : base(Execute, priority, type)
        {
            Product = product;
        }

        /// <summary>
        /// Convenience overload that starts the job at Background priority with the default JobType
        /// value.
        /// </summary>
        protected BaseFileDownloadJob(ImageProductSubSection product)
            : base(Execute, JobPriority.Background, default(JobType))
        {
            Product = product;
        }

        /// <summary>
        /// Static so it can be handed to the base constructor before the instance exists; a job
        /// that is not a BaseFileDownloadJob completes without doing anything.
        /// </summary>
        private static async Task Execute(IJob job, CancellationToken cancellationToken)
        {
            var downloadProperties = job as BaseFileDownloadJob;
            if (downloadProperties != null)
            {
                await downloadProperties.Run(cancellationToken);
            }
        }

        protected abstract Task Run(CancellationToken cancellationToken);

        /// <summary>
        /// Only the JobPriority property changes here; reordering queued work is left to whatever
        /// reads it.
        /// </summary>
        public void ToVisible()
        {
            JobPriority = JobPriority.High;
        }

        public void ToActive()
        {
            JobPriority = JobPriority.Normal;
        }

        public void ToBackground()
        {
            JobPriority = JobPriority.Background;
        }
    }
}
