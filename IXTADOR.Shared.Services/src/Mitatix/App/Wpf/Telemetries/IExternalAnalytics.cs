using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Mitatix.App.Wpf.Telemetries
{
    /// <summary>
    /// Defines the interface for off-the-shelf analytics services
    /// </summary>
    public interface IExternalAnalytics
    {
        /// <summary>
        /// Dispatch cached events, start analytics and reporting threads (if required by the implementation)
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// Track an event-based telemetry message of the given event type
        /// </summary>
        /// <param name="eventType">Event type</param>
        /// <param name="attributes">Attributes</param>
        /// <param name="metrics">Metrics</param>
        void TrackEvent(string eventType, [CanBeNull] System.Collections.Generic.Dictionary<string, string> attributes = null,
                        [CanBeNull] System.Collections.Generic.Dictionary<string, double> metrics = null);

        /// <summary>Track an application crash</summary>
        /// <param name="exception">Exception that crashed the app</param>
        /// <param name="context">Any important context to interpret the crash later on</param>
        void TrackCrash([CanBeNull] System.Exception exception, [CanBeNull] string context = null);

        /// <summary>
        ///     Track a non-fatal exception
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="context">Any relevant context for that exception</param>
        void TrackException([CanBeNull] System.Exception exception, [CanBeNull] string context = null);
    }
}
