/*
 * Async store action that asks the borehole metadata export endpoint to generate a report for one
 * project, chosen by file type, interval name and sensor. It posts those three values to the
 * project's generateReport path and dispatches no messages. The optional callback gets null after
 * the post completes, or the caught exception if the post throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class GenerateProjectReportAction : AsyncAction<AppState>
    {
        public const string Type = "GenerateProjectReportAction";
        readonly string _projectId;
        readonly string _fileTypeId;
        readonly string _interval;
        readonly Sensor _sensor;
        readonly Action<Exception> _callback;

        /// <summary>
        /// Resolved from the MvvmCross container at construction, so creating the action needs the
        /// request interface to be registered first.
        /// </summary>
        readonly IMicroServiceRequestInterface _requestInterface = Mvx.Resolve<IMicroServiceRequestInterface>();

        /// <summary>
        /// POST body: the constructor's interval argument travels as IntervalName, and Sensor is
        /// sent as given.
        /// </summary>
        public class Request
        {
            public string FileTypeId { get; set; }
            public string IntervalName { get; set; }
            public Sensor Sensor { get; set; }
        }

        public GenerateProjectReportAction(string projectId, string fileTypeId, string interval, Sensor sensor, Action<Exception> callback) : base(Type)
        {
            _projectId = projectId;
            _fileTypeId = fileTypeId;
            _interval = interval;
            _sensor = sensor;
            _callback = callback;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            _ = getState().Projects?.ProjectsById?[_projectId];

            try
            {
                await _requestInterface.Post<Request>($"boreholemetadata/v1/export/project/{_projectId}/generateReport", new Request
                {
                    FileTypeId = _fileTypeId,
                    IntervalName = _interval,
                    Sensor = _sensor
                });

                _callback?.Invoke(null);

            }
            catch (Exception exception)
            {
                _callback?.Invoke(exception);
            }
        }
    }
}
