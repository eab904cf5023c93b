/*
 * Applies a downloaded app update as an async store action. It reports the start, awaits the
 * update service, then dispatches either the returned version string or the caught exception, so
 * the store sees a start message followed by a success or failure message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Components.Update.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
    public class ApplyAppUpdateAction : AsyncAction<AppState>
    {
        public const string Type = "ApplyAppUpdateAction";
        private readonly IUpdateService updateService;

        public ApplyAppUpdateAction(IUpdateService updateService) : base(Type)
        {
            this.updateService = updateService;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch.Invoke(new AppyAppUpdateStarted());
            try
            {
                var newVersion = await updateService.ApplyUpdate();
                dispatch.Invoke(new ApplyAppUpdateSuccess(newVersion));
            }
            catch (Exception ex)
            {
                // Any exception from ApplyUpdate, or from dispatching the success message, becomes
                // a failure message instead of escaping Execute.
                dispatch.Invoke(new ApplyAppUpdateFailed(ex));
            }
        }
    }
}
