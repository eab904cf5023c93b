/*
 * Chooses between the registration service's Register and Unregister using the flag captured at
 * construction. The method awaits nothing, so the call runs synchronously and the returned task is
 * already finished when Execute returns. A service exception is carried by that task instead of
 * being thrown directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.ApplicationLauncher;

namespace Mitatix.App.Common.Components.Settings.Action
{
    /// <summary>
    /// Registers or unregisters the url launch handling.
    /// </summary>
    public class UrlLaunchStatusChangeAction : AsyncAction<AppState>
    {
        public new const string Type = "UrlLaunchStatusChangeAction";

        private readonly IUrlLaunchRegistrationService _urlLaunchService;
        private readonly bool _enable;

        public UrlLaunchStatusChangeAction(IUrlLaunchRegistrationService urlLaunchService, bool enable) : base(Type)
        {
            _urlLaunchService = urlLaunchService;
            _enable = enable;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Neither dispatch nor state is used, so the outcome is not announced through any
            // message.
            if (_enable)
                _urlLaunchService.Register();
            else
                _urlLaunchService.Unregister();
        }
    }
}
