// Stands in for the telemetry service the desktop shell reported to: the start and stop of events
// and scenes, and errors, are recorded locally, one line each in a file of the data folder.
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Telemetries;

namespace Mitatix.App
{
    public class LocalTelemetricService : ITelemetricService
    {
        private readonly string _path;

        public LocalTelemetricService(string path)
        {
            _path = path;
        }

        public void StartEvent(string eventName, Dictionary<string, IComparable> parameters = null)
        {
            LocalLog.Append(_path, "start event", eventName, parameters);
        }

        public void StopEvent(string eventName, Dictionary<string, IComparable> parameters = null)
        {
            LocalLog.Append(_path, "stop event", eventName, parameters);
        }

        public void LogError(Exception exception, Dictionary<string, IComparable> parameters = null)
        {
            LocalLog.Append(_path, "error", exception, parameters);
        }

        public void StartScene(string sceneName, Dictionary<string, IComparable> parameters = null)
        {
            LocalLog.Append(_path, "start scene", sceneName, parameters);
        }

        public void StopScene(string sceneName, Dictionary<string, IComparable> parameters = null)
        {
            LocalLog.Append(_path, "stop scene", sceneName, parameters);
        }
    }
}
