/*
 * Message for a project-level interval creation where some boreholes failed. It carries the
 * project id and a map from each failed entry's key to its exception. It implements only
 * IProjectSpecific, so it exposes no single borehole id.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForPartialFailure : Message, IProjectSpecific
    {
        public const string Type = nameof(CreateReportIntervalForPartialFailure);
        /// <summary>
        /// Keys are typed as object; the constructor replaces this empty dictionary with the one
        /// passed in, including null.
        /// </summary>
        public Dictionary<object, Exception> FailedBoreholes { get; } = new Dictionary<object, Exception>();

        public CreateReportIntervalForPartialFailure(string projectId,  Dictionary<object, Exception> failedBoreholes) : base(nameof(CreateReportIntervalForPartialFailure))
        {
            ProjectId = projectId;
            FailedBoreholes = failedBoreholes;
        }

        public string ProjectId { get; }
    }
}
