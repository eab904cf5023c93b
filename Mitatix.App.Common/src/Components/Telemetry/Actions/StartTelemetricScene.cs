/*
 * Async store action that opens a telemetry scene: the constructor captures the service and scene
 * name, and Execute calls StartScene with no properties when the action runs. It neither
 * dispatches messages nor reads state.
 */
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Telemetries;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Telemetry.Actions
{
    internal class StartTelemetricScene : AsyncAction<AppState>
    {
        /// <summary>
        /// Same string as the one passed to the base constructor, so both name this action.
        /// </summary>
        public const string Type = "StartTelemetricScene";
        private readonly ITelemetricService _telemetricService;
        private readonly string _sceneName;

        public StartTelemetricScene(ITelemetricService telemetricService, string sceneName) : 
            base("StartTelemetricScene")
        {
            _telemetricService = telemetricService;
            _sceneName = sceneName;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            _telemetricService.StartScene(_sceneName, null);
        }
    }
}
