/*
 * Message recording that creating a report interval for a single borehole failed. It carries the
 * project id, the borehole id and the exception that was raised, and exposes the two ids through
 * IProjectSpecific and IBoreholeSpecific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForBoreholeFailure :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        /// <summary>
        /// Holds the same string this class passes to the Message base constructor, so both name
        /// this class.
        /// </summary>
        public const string Type = nameof(CreateReportIntervalForBoreholeFailure);

        public CreateReportIntervalForBoreholeFailure(
            string projectId,
            string boreholeId,
            Exception exception) : base(nameof(CreateReportIntervalForBoreholeFailure))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The exception is stored as given; a null argument leaves Exception null.
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
