/*
 * Async store action that ends a timed telemetry event. It pairs with StartTelemetricTimedEvent
 * through the shared event name. The constructor stores the service, the name and optional
 * properties. Execute only forwards them to StopEvent; dispatch, state and the cancellation token
 * are not used.
 */
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Telemetries;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Telemetry.Actions
{
    public class StopTelemetricTimedEvent : AsyncAction<AppState>
    {
        public const string Type = "StopTelemetricTimedEvent";
        public StopTelemetricTimedEvent(
            ITelemetricService telemetricService, 
            string eventName, 
            Dictionary<string, IComparable> properties = null) : 
            base("StopTelemetricTimedEvent")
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
            // The event name must match the one used to start the event for the service to pair
            // the two calls.
            _telemetricService.StopEvent(_eventName, _properties);
        }

        private readonly ITelemetricService _telemetricService;
        private readonly string _eventName;
        private readonly Dictionary<string, IComparable> _properties;
    }
}
