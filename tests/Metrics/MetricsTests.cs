/*
 * Tests the static Metrics.Client fallback and the MixPanelMetrics client. The client's HTTP post
 * is captured by the test, so the posted event can be decoded and checked. A stepping clock and a
 * fixed location make the duration and location properties predictable.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Metrics;
using Mixpanel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mitatix.Tests.Metrics
{
    public class MetricsTests
    {
        private class StepClock : IClock
        {
            private DateTime now = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            /// <summary>
            /// Each read returns the current value and then advances it by 1.5 seconds. Two
            /// successive reads therefore differ by 1.5, the Duration the test expects.
            /// </summary>
            public DateTime CurrentTime { get { var t = this.now; this.now = this.now.AddSeconds(1.5); return t; } }
        }

        private class FixedLocation : ILocationService
        {
            public Task<Location> GetLocation() => Task.FromResult(new Location("Perth", "Australia", "AU"));
        }

        [Fact]
        public void ClientFallsBackToANoOpClientWhileNoneIsSet()
        {
            // Clearing the client must still leave a usable no-op client. Its dependency metrics
            // have no properties.
            IXTADOR.Metrics.Metrics.Client = null;
            var fallback = IXTADOR.Metrics.Metrics.Client;
            Assert.NotNull(fallback);
            Assert.Null(fallback.StartDependency("anything").Properties);

            var own = new MixPanelMetrics(new StepClock(), new FixedLocation());
            IXTADOR.Metrics.Metrics.Client = own;
            Assert.Same(own, IXTADOR.Metrics.Metrics.Client);
            IXTADOR.Metrics.Metrics.Client = null;
            // Setting null again must return the same fallback instance, not a new one.
            Assert.Same(fallback, IXTADOR.Metrics.Metrics.Client);
        }

        [Fact]
        public async Task StartedDependencyReachesTheClientWithItsEventAndProperties()
        {
            var posted = new BlockingCollection<string>();
            // This replaces the Mixpanel library's HTTP post, so the body is captured instead of
            // sent.
            MixpanelConfig.Global.AsyncHttpPostFn = (url, body) => { posted.Add(body); return Task.FromResult(true); };
            var metrics = new MixPanelMetrics(new StepClock(), new FixedLocation()) { GroupingId = "user-7" };
            Assert.Throws<ArgumentNullException>(() => metrics.Start(null));
            metrics.Start("project-key");

            var metric = metrics.StartDependency("LoadBorehole");
            metric.AddProperty("City", "Own city");
            // Failing the metric is what posts it, carrying the error message.
            metric.Fail("timeout");

            Assert.True(posted.TryTake(out var body, TimeSpan.FromSeconds(10)));
            Assert.StartsWith("data=", body);
            // The body is "data=" followed by base64 JSON. Substring(5) removes that prefix before
            // decoding.
            var message = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(body.Substring(5))));
            Assert.Equal("LoadBorehole", (string)message["event"]);
            var properties = message["properties"];
            Assert.Equal("project-key", (string)properties["token"]);
            Assert.Equal("user-7", (string)properties["DistinctId"]);
            Assert.Equal("Own city", (string)properties["City"]);
            Assert.Equal("AU", (string)properties["CountryCode"]);
            Assert.Equal("timeout", (string)properties["ErrorMessage"]);
            Assert.Equal(1.5, (double)properties["Duration"]);
            await Task.CompletedTask;
        }
    }
}
