/*
 * Sends requests through the microservice request interface to a loopback server that replays
 * queued replies and records what arrives. The tests check how paths are joined, which headers go
 * out, how 304 and error statuses are handled, and how proxy credentials are attached. Each test
 * queues one reply per expected request with Reply before calling the interface. Requests then
 * holds what was received, in order, as method and path, headers and body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Network;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class RequestInterfaceTests
    {
        private static string Jwt(DateTime expires)
        {
            // Each part is base64url, with plus and slash swapped and the padding dropped, as
            // tokens are encoded.
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // The token carries only an exp claim in Unix seconds. Its signature part is a fixed
            // string, so the token suits only code that reads the expiry.
            return Part("{\"alg\":\"HS256\"}") + "." + Part("{\"exp\":" + (long)expires.UnixSecondsFromDate() + "}") + ".c2ln";
        }

        [Theory]
        [InlineData("clientresources/v1/client", "/clientresources/v1/client")]
        [InlineData("/clientresources//v1/client", "/clientresources/v1/client")]
        public async Task RelativePathsAreJoinedToTheEndpoint(string relativePath, string expectedPath)
        {
            using (var service = new Loopback())
            {
                service.Reply(200, "[\"a\",\"b\"]");
                var result = await service.Client().Request<List<string>>(relativePath);

                Assert.Equal(new[] { "a", "b" }, result);
                Assert.True(service.Requests.TryDequeue(out var request));
                Assert.Equal("GET " + expectedPath, request.Item1);
                // No token was given, so no Authorization header goes out.
                Assert.Null(request.Item2["Authorization"]);
            }
        }

        /// <summary>
        /// The constructors that take no http client send through a client of their own.
        /// </summary>
        [Fact]
        public async Task AnInterfaceBuiltWithoutAClientStillSends()
        {
            using (var service = new Loopback())
            {
                // Two replies are queued because each of the two interfaces below sends once.
                service.Reply(200, "\"done\"");
                service.Reply(200, "\"done\"");
                var endpoint = new MicroServiceEndpoint(service.Url);

                // The string result is the body as sent, quotes included, not the JSON value it
                // holds.
                Assert.Equal("\"done\"", await new DefaultMicroServiceRequestInterface(endpoint, service.Authentication).Request<string>("jobs/1"));
                // Passing null for the client behaves the same as leaving it out.
                Assert.Equal("\"done\"", await new DefaultMicroServiceRequestInterface(endpoint, service.Authentication, null).Request<string>("jobs/1"));
            }
        }

        [Fact]
        public async Task ASignedInRequestCarriesTheTokenAndTheModifiedDateAndAcceptsNotModified()
        {
            using (var service = new Loopback())
            {
                // The token expires an hour from now, so it is sent as it is.
                var token = Jwt(DateTime.UtcNow.AddHours(1));
                var since = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                // A 304 with an empty body tells the client that nothing changed since the date it
                // sent.
                service.Reply(304, "");

                var result = await service.Client(token).Request<List<string>>("projects", since);

                // The result wraps the data with a change flag. On a 304, Data is null and
                // DidChange is false rather than an error.
                Assert.Null(result.Data);
                Assert.False(result.DidChange);
                Assert.True(service.Requests.TryDequeue(out var request));
                Assert.Equal("Bearer " + token, request.Item2["Authorization"]);
                // The modified date travels in X-Date-Modified as whole Unix seconds.
                Assert.Equal(((long)since.UnixSecondsFromDate()).ToString(), request.Item2["X-Date-Modified"]);
            }
        }

        /// <summary>
        /// A server error is tried once more (after the interface's 10 s pause); a missing
        /// resource is not.
        /// </summary>
        [Theory]
        [InlineData(new[] { 500, 200 }, 2, null)]
        [InlineData(new[] { 404 }, 1, typeof(HttpNotFound))]
        public async Task ServerErrorsAreRetriedOnce(int[] statuses, int expectedRequests, Type expectedException)
        {
            using (var service = new Loopback())
            {
                // Replies are used in the order queued, so the retry after the 500 gets the 200.
                foreach (var status in statuses)
                    service.Reply(status, "\"done\"");

                // The call starts before the branch, so each row awaits the same task.
                var call = service.Client().Request<string>("jobs/1");
                if (expectedException == null)
                    Assert.Equal("\"done\"", await call);
                else
                    Assert.IsType(expectedException, await Record.ExceptionAsync(() => call));
                // Two requests for the 500 row and one for the 404 row show that only the server
                // error is retried.
                Assert.Equal(expectedRequests, service.Requests.Count);
            }
        }

        /// <summary>
        /// Behind an authenticating proxy, the requests made before sign-in carry the saved proxy
        /// pair, whatever their method.
        /// </summary>
        [Fact]
        public async Task TheSavedProxyPairGoesWithRequestsMadeBeforeSignIn()
        {
            using (var service = new Loopback())
            {
                var endpoint = new MicroServiceEndpoint(service.Url);
                // Four replies, one for each of the GET, POST, PUT and DELETE below.
                for (var i = 0; i < 4; i++)
                    service.Reply(200);
                var credentials = new Loopback.Credentials { ProxyUsername = "proxy-user", ProxyPassword = "proxy-password" };
                // The authenticator gets the saved proxy credentials but no sign-in happens, so
                // each call below is made before sign-in.
                var client = new DefaultMicroServiceRequestInterface(endpoint, new MicroServiceAuthenticator(endpoint, new Loopback.Tokens(), credentials, null),
                    null, new JsonResponseParser(), new AdaptiveHttpClient());

                await client.Request("minerallookup/v1/mineral", null);
                await client.SaveData("shares", "{}", null);
                await client.PutData("shares/1", "{}", null, false);
                await client.DeleteData("shares/1", null, null, false);

                // Proxy-Authorization uses HTTP Basic: the base64 of user:password.
                var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("proxy-user:proxy-password"));
                Assert.Equal(new[] { basic, basic, basic, basic }, service.Requests.Select(r => r.Item2["Proxy-Authorization"]));
            }
        }
    }
}
