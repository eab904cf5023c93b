/*
 * Message recording that deleting a report interval for one borehole failed. It carries the
 * project and borehole ids and the exception, exposed through IProjectSpecific and
 * IBoreholeSpecific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForBoreholeFailure :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        /// <summary>
        /// Same string the constructor gives to the Message base, naming this class.
        /// </summary>
        public const string Type = nameof(DeleteReportIntervalForBoreholeFailure);

        public DeleteReportIntervalForBoreholeFailure(
            string projectId,
            string boreholeId,
            Exception exception) : base(nameof(DeleteReportIntervalForBoreholeFailure))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // Stored as received; DeleteReportInterval.ForBorehole passes the exception it caught.
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
