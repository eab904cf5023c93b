/*
 * Runs a project statistics export as an async action and reports progress through three
 * project-scoped messages. Execute dispatches Started, awaits the exporter with the project id and
 * column list given at construction, then dispatches Success, or Failed carrying the caught
 * exception. Export errors surface only as the Failed message, since Execute catches them itself.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class ExportProjectStatistics : AsyncAction<AppState>
    {
        public const string Type = "ExportProjectStatistics";

        private readonly string _projectId;
        private readonly IProjectStatisticsExporter _projectStatisticsExporter;
        private readonly List<Column> _columns;

        public ExportProjectStatistics(string projectId,
            IProjectStatisticsExporter projectStatisticsExporter,
            List<Column> columns) : base(Type)
        {
            _projectId = projectId;
            _projectStatisticsExporter = projectStatisticsExporter;
            _columns = columns;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Dispatched before the try block, so handlers of Started run even if the export later
            // fails; an exception from this dispatch itself is not caught here.
            dispatch(new ExportProjectStatisticsStarted(_projectId));

            try
            {
                // An exception of any type from the exporter is caught below and turned into a
                // Failed message, so the Task returned by Execute completes normally on export
                // errors.
                await _projectStatisticsExporter.Export(_projectId, _columns);
                dispatch(new ExportProjectStatisticsSuccess(_projectId));
            }
            catch (Exception exception)
            {
                dispatch(new ExportProjectStatisticsFailed(_projectId, exception));
            }
        }
    }

    public class ExportProjectStatisticsStarted : Message, IProjectSpecific
    {
        public const string Type = "ExportProjectStatisticsStarted";

        public ExportProjectStatisticsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ExportProjectStatisticsSuccess : Message, IProjectSpecific
    {
        public const string Type = "ExportProjectStatisticsSuccess";

        public ExportProjectStatisticsSuccess(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ExportProjectStatisticsFailed : Message, IProjectSpecific
    {
        public const string Type = "ExportProjectStatisticsFailed";

        public ExportProjectStatisticsFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        /// <summary>
        /// The exception caught during export, kept for handlers of this message.
        /// </summary>
        public Exception Exception { get; }
        public string ProjectId { get; }
    }
}
