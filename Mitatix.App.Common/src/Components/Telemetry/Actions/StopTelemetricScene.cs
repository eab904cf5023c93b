/*
 * Async store action that closes a telemetry scene. It captures the service, the scene name and
 * optional properties when built. Execute passes them to StopScene without dispatching anything.
 * Unlike StartTelemetricScene, it lets the caller attach properties when the scene ends.
 */
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Telemetries;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Telemetry.Actions
{
    public class StopTelemetricScene : AsyncAction<AppState>
    {
        public const string Type = "StopTelemetricScene";

        public StopTelemetricScene(
            ITelemetricService telemetricService,
            string sceneName,
            Dictionary<string, IComparable> properties = null) :
            base("StopTelemetricScene")
        {
            _telemetricService = telemetricService;
            _properties = properties;
            _sceneName = sceneName;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // A null property dictionary is passed through as is when none was supplied.
            _telemetricService.StopScene(_sceneName, _properties);
        }

        private readonly ITelemetricService _telemetricService;
        private readonly Dictionary<string, IComparable> _properties;
        private readonly string _sceneName;
    }
}
