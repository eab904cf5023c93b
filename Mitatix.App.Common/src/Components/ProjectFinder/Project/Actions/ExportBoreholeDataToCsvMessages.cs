/*
 * Messages the CSV export action dispatches to mark its start, its success and its failure. Each
 * carries the project id through IProjectSpecific, and the failure message also carries the
 * exception that stopped the export.
 */
using System;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    public class ExportBoreholeDataToCsvStarted : Message, IProjectSpecific
    {
        public const string Type = "ExportBoreholeDataToCsvStarted";

        public ExportBoreholeDataToCsvStarted(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ExportBoreholeDataToCsvSuccess : Message, IProjectSpecific
    {
        public const string Type = "ExportBoreholeDataToCsvSuccess";

        public ExportBoreholeDataToCsvSuccess(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ExportBoreholeDataToCsvFailed : Message, IProjectSpecific
    {
        public const string Type = "ExportBoreholeDataToCsvFailed";

        /// <summary>
        /// The exception is stored as given, so handlers can read the cause of the failure.
        /// </summary>
        public ExportBoreholeDataToCsvFailed(string projectId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
