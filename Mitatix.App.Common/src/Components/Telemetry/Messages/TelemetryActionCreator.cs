/*
 * Static factory for the telemetry actions. Each method wraps its arguments, together with one
 * shared ITelemetricService, in the matching action and returns it as a Message for dispatch. The
 * work happens only when the store executes the action.
 */
using Mitatix.App.Common.Components.Telemetry.Actions;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Telemetries;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.Telemetry.Messages
{

    /// <summary>
    /// Single point for creation of telemetry action messages
    /// </summary>
    public static class TelemetryActionCreator
    {
        public  static Message StartEvent(string eventName,
            Dictionary<string, IComparable> properties = null)
        {
            return new StartTelemetricTimedEvent(_telemetricService, eventName, properties);
        }

        public  static Message StopEvent(string eventName,
            Dictionary<string, IComparable> properties = null)
        {
            return new StopTelemetricTimedEvent(_telemetricService, eventName, properties);
        }

        public  static Message StartScene(string sceneName)
        {
            return new StartTelemetricScene(_telemetricService, sceneName);
        }

        public  static Message StopScene(string name, Dictionary<string, IComparable> properties = null)
        {
            return new StopTelemetricScene(_telemetricService, name, properties);
        }

        /// <summary>
        /// Resolved from the Mvx IoC container when the class is initialized, before its first use.
        /// The service must already be registered by then. A failure surfaces as a type
        /// initialization error on every later call.
        /// </summary>
        private static ITelemetricService _telemetricService = Mvx.Resolve<ITelemetricService>();
    }
}
