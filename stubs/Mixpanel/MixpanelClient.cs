// Stand-in for the Mixpanel client library (not served by any registry here).
// Only the members that IXTADOR.Metrics calls: it builds a track request from the event and its
// properties, serializes it with the configured function, and hands it to the configured post
// function at TrackUrl, which the caller sets (by default this machine).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Mixpanel
{
    public class MixpanelConfig
    {
        public static MixpanelConfig Global { get; } = new MixpanelConfig();

        /// <summary>Posts a form body to a URL; true when the service accepted it.</summary>
        public Func<string, string, Task<bool>> AsyncHttpPostFn { get; set; }

        public Action<string, Exception> ErrorLogFn { get; set; }

        public Func<object, string> SerializeJsonFn { get; set; }

        /// <summary>Where track requests go.</summary>
        public string TrackUrl { get; set; } = "http://127.0.0.1:8089/track";
    }

    public class MixpanelClient
    {
        private readonly string token;

        public MixpanelClient(string token)
        {
            this.token = token ?? throw new ArgumentNullException(nameof(token));
        }

        public async Task<bool> TrackAsync(string eventName, IDictionary<string, object> properties)
        {
            var config = MixpanelConfig.Global;
            try
            {
                var eventProperties = new Dictionary<string, object> { ["token"] = this.token };
                if (properties != null)
                {
                    foreach (var pair in properties)
                    {
                        eventProperties[pair.Key] = pair.Value;
                    }
                }

                var message = new Dictionary<string, object> { ["event"] = eventName, ["properties"] = eventProperties };
                var json = config.SerializeJsonFn(message);
                var body = "data=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                return await config.AsyncHttpPostFn(config.TrackUrl, body);
            }
            catch (Exception e)
            {
                config.ErrorLogFn?.Invoke("Tracking '" + eventName + "' failed", e);
                return false;
            }
        }
    }
}
