/*
 * Message recording that fetching report intervals for one borehole failed. It carries the project
 * and borehole ids and the exception caught by FetchReportIntervals.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchReportIntervalsFailed :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        public const string Type = nameof(FetchReportIntervalsFailed);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// Named Error here, while the create and delete failure messages use the name Exception
        /// for the same kind of value.
        /// </summary>
        public Exception Error { get; }

        public FetchReportIntervalsFailed(string projectId, string boreholeId, Exception error) : base(nameof(FetchReportIntervalsFailed))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Error = error;
        }
    }
}
