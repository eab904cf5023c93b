/*
 * Async store action that starts a timed telemetry event. It holds the service, the event name and
 * an optional property dictionary from construction. Execute forwards them to StartEvent and does
 * nothing else: it neither dispatches nor reads state. StopTelemetricTimedEvent is the matching
 * action that ends the event.
 */
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Telemetries;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Telemetry.Actions
{
    public class StartTelemetricTimedEvent : AsyncAction<AppState>
    {
        public const string Type = "StartTelemetricTimedEvent";

        public StartTelemetricTimedEvent (
            ITelemetricService telemetricService, 
            string eventName,
            Dictionary<string, IComparable> properties = null) : 
            base("StartTelemetricTimedEvent")
        {
            _telemetricService = telemetricService;
            _eventName = eventName;
            _properties = properties;
        }

        public override async Task Execute(
            Action<Message> dispatch, 
            Func<AppState> getState, 
            CancellationToken cancellationToken)
        {
            // Properties stay null when the caller gave none, and are handed to the service
            // unchanged.
            _telemetricService.StartEvent(_eventName, _properties);
        }

        private readonly ITelemetricService _telemetricService;
        private readonly string _eventName;
        private readonly Dictionary<string, IComparable> _properties;
    }
}
