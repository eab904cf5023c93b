/*
 * Sends finished dependency metrics to Mixpanel. Start fills in any global Mixpanel hooks that are
 * still unset and creates the client. StartDependency builds a DependencyMetric whose finish
 * callback adds location fields and tracks the metric under its current name. Start must run
 * before any metric finishes, because tracking uses the client that Start creates.
 */
using IXTADOR.Metrics;
using Mixpanel;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;

namespace IXTADOR.Metrics
{
    public class MixPanelMetrics : IMetricClient
    {
        private const string CrashFileName = "crashLog.txt";

        public string GroupingId { get; set; }
        MixpanelClient client;
        IClock clock;
        ILocationService locationService;
        /// <summary>
        /// The default wiring uses UTC system time and the web geolocation service.
        /// </summary>
        public MixPanelMetrics() : this(new SystemClock(), new FreeGeoIpLocationService()) {}
        public MixPanelMetrics(IClock clock, ILocationService locationService)
        {
            this.clock = clock;
            this.locationService = locationService;
        }
        public void Start(string metricsKey)
        {
            if (metricsKey == null) { throw new ArgumentNullException("metricsKey"); }

            this.SetUpDefaults();
            this.client = new MixpanelClient(metricsKey);
        }

        private void SetUpDefaults()
        {
            // Each hook is set only when it is null, so hooks set elsewhere, or by an earlier
            // Start, are kept.
            if (MixpanelConfig.Global.AsyncHttpPostFn == null)
            {
                MixpanelConfig.Global.AsyncHttpPostFn = ( async (url, stringContent) => {
                        using (var client = new HttpClient()) {
                            var resp = await client.PostAsync(url, new StringContent(stringContent));
                            // Reports success only for a success status whose body is exactly 1;
                            // any other status returns false.
                            if (resp.IsSuccessStatusCode) {
                                var result = await resp.Content.ReadAsStringAsync();      
                                // Decodes the posted body from its sixth character on as base64
                                // and passes the text, minus its last byte, to LogMixpanelErrors.
                                byte[] bytes = Convert.FromBase64String(stringContent.Substring(5));
                                LogMixpanelErrors(System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1), null);
                                return result == "1";      
                            } else {
                                return false;
                            }
                        }
                    });
            }
            if (MixpanelConfig.Global.ErrorLogFn == null) { MixpanelConfig.Global.ErrorLogFn = LogMixpanelErrors; }
            if (MixpanelConfig.Global.SerializeJsonFn == null)
            { MixpanelConfig.Global.SerializeJsonFn = JsonConvert.SerializeObject; }
        }
        private static void LogMixpanelErrors(string message, Exception exception)
        {

        }
        public IDependencyMetric StartDependency(string dependencyName)
        {
            // The async lambda becomes an Action, so Finish and Fail return before tracking
            // completes, and its exceptions do not reach them.
            var metric = new DependencyMetric(dependencyName, async dependency
                => await this.TrackDependency(dependency), clock);

            // Added at start so this id wins over any later DistinctId, since existing keys are
            // never replaced.
            if (!string.IsNullOrEmpty(this.GroupingId))
            {
                metric.AddProperty("DistinctId", this.GroupingId);
            }

            return metric;
        }

        private async Task TrackDependency(IDependencyMetric dependency)
        {
            var location = await this.locationService.GetLocation();
            dependency.AddProperty("City", location.City);
            dependency.AddProperty("CountryCode", location.CountryCode);
            dependency.AddProperty("CountryName", location.CountryName);
            // Reads Name at finish time, so a Rename before Finish changes the event name.
            await this.client.TrackAsync(dependency.Name, dependency.Properties);
        }
    }
}
