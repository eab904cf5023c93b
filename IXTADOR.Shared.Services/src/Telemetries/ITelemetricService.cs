/*
 * Declares start and stop calls for named events and for named scenes, plus error logging. Each
 * call takes an optional dictionary of comparable parameters. Start and stop calls take a name
 * rather than a handle, so a caller picks what to stop by passing the same name again.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Telemetries
{
    public interface ITelemetricService
    {
        void StartEvent(string eventName, Dictionary<string, IComparable> parameters = null);

        void StopEvent(string eventName, Dictionary<string, IComparable> parameters = null);

        void LogError(Exception exception, Dictionary<string, IComparable> parameters = null);

        void StartScene(string sceneName, Dictionary<string, IComparable> parameters = null);

        void StopScene(string sceneName, Dictionary<string, IComparable> parameters = null);
    }
}
