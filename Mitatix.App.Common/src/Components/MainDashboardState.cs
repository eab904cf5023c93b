/*
 * Tracks a pending sign-out: a request message sets the flag and a completed user sign-out clears
 * it.
 */
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components
{
    public class MainDashboardState
    {
        public static MainDashboardState InitialState = new MainDashboardState();

        /// <summary>
        /// Left out of JSON serialization, so the flag is not persisted.
        /// </summary>
        [JsonIgnore]
        public bool SignOutRequested { get; private set; }

        public static MainDashboardState Reduce(MainDashboardState input, Message message)
        {
            switch (message.MessageType)
            {
                case "RequestToSignOut": input.SignOutRequested = true; break;
                case "UserSignOut": input.SignOutRequested = false; break;
            }

            // Any other message type leaves the flag unchanged.
            return input;
        }
    }
}
