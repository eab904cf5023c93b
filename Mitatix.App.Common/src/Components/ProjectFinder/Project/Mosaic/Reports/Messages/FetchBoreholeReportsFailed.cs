/*
 * Message raised when fetching a borehole's reports fails. It carries the borehole id for routing
 * and the exception that caused the failure, so a handler can record or show the error.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class FetchBoreholeReportsFailed : Message, IBoreholeSpecific {
        public const string Type = nameof(FetchBoreholeReportsFailed);

        public Exception Exception { get; }
        public string BoreholeId { get; }

        public FetchBoreholeReportsFailed(string boreholeId, Exception exception) : base(Type) {
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
