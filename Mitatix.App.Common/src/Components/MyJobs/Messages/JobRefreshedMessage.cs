/*
 * Wraps a borehole import status response from the job manager service, as dispatched by
 * RefreshAllJobStatusAction, with optional error text.
 */
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class JobRefreshedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "JobRefreshedMessage";

        public JobRefreshedMessage(BoreholeImportJobResponse job, string error=null) : base(Type)
        {
            // JobId is copied from the response, so a null job throws here.
            JobId = job.BoreholeJobId;
            Job = job;
            Error = error;
        }

        public string JobId { get; }

        public BoreholeImportJobResponse Job { get; }

        public string Error { get; }
    }
}
