/*
 * Represents a telemetry event with a type and a name; Stop ends it and can take extra comparable
 * parameters.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Telemetries
{
    public interface ITelemetricEvent
    {
        void Stop(Dictionary<string, IComparable> parameters = null);

        TelemetricEventType Type { get; }
        string Name { get; }
    }
}
