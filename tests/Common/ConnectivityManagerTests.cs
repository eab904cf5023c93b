/*
 * Tests that the connectivity wrapper around the app's micro-service requests tracks whether the
 * service can be reached. The first test sends a real request through the app's composed services.
 * A Shell points the endpoint at a Loopback server that answers "/status". The test then checks
 * that one OnlineMessage is published and that the watcher changes state. The second test builds a
 * ConnectivityManager directly over a stub whose calls fail with a chosen exception until the
 * failure is cleared. Both tests keep their messenger tokens referenced until the end, because an
 * MvvmCross subscription lasts only while its token does.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Services;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class ConnectivityManagerTests
    {
        [Fact]
        public async Task A_request_through_the_app_reports_the_service_online()
        {
            // The usings nest, so the Shell is disposed before the loopback server. The Shell's
            // endpoint is the server's URL, so the app's requests reach it.
            using (var service = new Loopback())
            using (new Shell(endpoint: service.Url))
            {
                // The app asks for the relative path "status". The loopback answers it at
                // "/status" with 200 and an empty JSON object.
                service.Reply("/status", 200, "{}");
                var online = 0;
                // The counter goes up once for each OnlineMessage the hub delivers.
                var token = Mvx.Resolve<IMvxMessenger>().Subscribe<OnlineMessage>(m => online++);
                var watcher = Mvx.Resolve<IConnectivityWatcher>();
                // Before any request has succeeded, the watcher still offers a retry.
                Assert.True(watcher.CanRetryConnection);

                (await Mvx.Resolve<IMicroServiceRequestInterface>().Request("status", null)).Dispose();

                // One successful request gives exactly one OnlineMessage.
                Assert.Equal(1, online);
                Assert.True(watcher.IsOnline);
                // Once the app is online, a retry is no longer offered.
                Assert.False(watcher.CanRetryConnection);
                // Keeps the token referenced up to here, so the subscription cannot be collected
                // while the test is still counting.
                GC.KeepAlive(token);
            }
        }

        /// <summary>
        /// Each row pairs a failure with whether the manager should still be online. A send failure
        /// wrapping a WebException means nothing answered, so the row expects offline. HttpNotFound
        /// means the service did answer, so the row expects online.
        /// </summary>
        public static TheoryData<Exception, bool> Failures => new TheoryData<Exception, bool>
        {
            { new HttpRequestException("send", new WebException("refused")), false },
            { new HttpNotFound("missing"), true }
        };

        [Theory, MemberData(nameof(Failures))]
        public async Task Only_an_unreachable_service_marks_the_app_offline_until_a_request_succeeds(Exception failure, bool stillOnline)
        {
            // The Shell only supplies the messengers here. The manager wraps the stub, so no
            // request reaches the endpoint.
            using (new Shell())
            {
                var offline = 0;
                var token = Mvx.Resolve<IMvxMessenger>().Subscribe<OfflineMessage>(m => offline++);
                var inner = new Requests { Failure = failure };
                // The manager receives the stub as its inner interface. It receives the app's
                // IMessenger, while the test counts OfflineMessage on the MvvmCross hub.
                var manager = new ConnectivityManager(inner, Mvx.Resolve<IMessenger>());
                IMicroServiceRequestInterface requests = manager;

                // The stub returns a faulted task, and the manager's Request<string> passes that
                // failure on to the caller.
                var thrown = await Assert.ThrowsAnyAsync<Exception>(() => requests.Request<string>("projects"));

                // The caller receives the same exception instance, not a wrapper.
                Assert.Same(failure, thrown);
                Assert.Equal(stillOnline, manager.IsOnline);
                // An unreachable service publishes exactly one OfflineMessage. A 404 publishes
                // none.
                Assert.Equal(stillOnline ? 0 : 1, offline);
                // With the failure cleared, the stub answers with default values. The next request
                // therefore succeeds and must bring the manager back online in both rows.
                inner.Failure = null;
                await requests.Request<string>("projects");
                Assert.True(manager.IsOnline);
                GC.KeepAlive(token);
            }
        }

        /// <summary>The wrapped request interface: every call fails with Failure while it is set.</summary>
        private class Requests : IMicroServiceRequestInterface
        {
            /// <summary>
            /// While this is non-null, every method returns a task faulted with this exact
            /// instance.
            /// </summary>
            public Exception Failure { get; set; }

            /// <summary>
            /// With no failure, the result is a completed task holding the value, or default(T)
            /// when none is passed. For example, Request&lt;string&gt; completes with null. With a
            /// failure set, the result is a faulted task.
            /// </summary>
            private Task<T> Answer<T>(T value = default) => Failure == null ? Task.FromResult(value) : Task.FromException<T>(Failure);
            /// <summary>
            /// Methods that return a response get a fresh 200 OK message, or the same failure.
            /// </summary>
            private Task<HttpResponseMessage> Response() => Answer(new HttpResponseMessage(HttpStatusCode.OK));

            public Task<T> Request<T>(string relativePath) => Answer<T>();
            public Task<HttpResponseMessage> Request(string relativePath, IDictionary<string, string> headers = null) => Response();
            public Task<Cachable<T>> Request<T>(string relativePath, DateTime? modifiedDate) => Answer<Cachable<T>>();
            public Task<Tout> Post<Tout, Tin>(string relativePath, Tin payload) => Answer<Tout>();
            /// <summary>
            /// Post&lt;T&gt; echoes its payload back as the result.
            /// </summary>
            public Task<T> Post<T>(string relativePath, T payload) => Answer(payload);
            public Task<List<T>> SaveData<T>(string relativePath, T payload, bool camelCase = false) => Answer(new List<T>());
            public Task<HttpResponseMessage> SaveData(string relativePath, string jsonPayload, IDictionary<string, string> headers = null) => Response();
            public Task<HttpResponseMessage> PutData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true) => Response();
            public Task<T2> Put<T2, T>(string relativePath, T payload) => Answer<T2>();
            public Task<HttpResponseMessage> PutData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true) => Response();
            public Task<Cachable<T>> PutCachable<T>(string relativePath, T payload, DateTime? modifiedDate) => Answer<Cachable<T>>();
            public Task<HttpResponseMessage> DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true) => Response();
            public Task<HttpResponseMessage> DeleteData(string relativePath, string payload = null, IDictionary<string, string> headers = null, bool retry = true) => Response();
            public Task<Cachable<T>> DeleteData<T>(string relativePath, T payload, DateTime? modifiedDate) => Answer<Cachable<T>>();
        }
    }
}
