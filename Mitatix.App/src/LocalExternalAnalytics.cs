// Stands in for the off-the-shelf analytics service the desktop shell reported to: events,
// crashes and exceptions are recorded locally, one line each in a file of the data folder.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App
{
    public class LocalExternalAnalytics : IExternalAnalytics
    {
        private readonly string _path;

        public LocalExternalAnalytics(string path)
        {
            _path = path;
        }

        /// <summary>Nothing is cached or sent on, so there is nothing to start.</summary>
        public Task StartAsync()
        {
            return Task.CompletedTask;
        }

        public void TrackEvent(string eventType, Dictionary<string, string> attributes = null, Dictionary<string, double> metrics = null)
        {
            LocalLog.Append(_path, "event", eventType, attributes, metrics);
        }

        public void TrackCrash(Exception exception, string context = null)
        {
            LocalLog.Append(_path, "crash", context, exception);
        }

        public void TrackException(Exception exception, string context = null)
        {
            LocalLog.Append(_path, "exception", context, exception);
        }
    }
}
