/*
 * Sends one activity entry to the activity audit service as an asynchronous store action. Any
 * exception from the service call is caught and dropped, so Execute completes normally whether or
 * not the entry was written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.AuditTrail.Actions
{
    public class LogActivityAction : AsyncAction<AppState>
    {
        public new const string Type = "LogActivityAction";

        private readonly ActivityLog _activity;
        private readonly IActivityAuditService _service;

        public LogActivityAction(ActivityLog activity) : base(Type)
        {
            // The service is resolved from the MvvmCross container when the action is built, not
            // when it runs, so the registration must exist at construction.
            _service = Mvx.Resolve<IActivityAuditService>();
            _activity = activity;
        }

        /// <summary>
        /// Dispatches no messages and does not read the state or the cancellation token.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                await _service.LogActivity(_activity);
            }
            catch (Exception)
            {

            }
        }
    }
}
