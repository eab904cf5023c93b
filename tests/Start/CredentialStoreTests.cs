using System;
using System.IO;
using System.Linq;
using System.Text;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication.Jwt;
using Mitatix.App;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Plugins.File;
using Xunit;

namespace Mitatix.Tests.Start
{
    public class CredentialStoreTests
    {
        /// <summary>
        /// The proxy sign-in stores the pair and restarts the program: the program started anew
        /// over the same data folder sends the pair to the proxy.
        /// </summary>
        [Fact]
        public void ProxyCredentialsOutliveTheRestartTheProxySignInAsksFor()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mitatix-proxy-" + Guid.NewGuid());
            var endpoint = new MicroServiceEndpoint(Loopback.FreeUrl());
            MicroServiceAuthenticator Start() => new MicroServiceAuthenticator(endpoint, new Loopback.Tokens(),
                new CredentialStore(new DiskDataStore(new MvxFileStore(folder)), new LocalExternalAnalytics(Path.Combine(folder, "analytics.log"))), null);

            Start().SetProxyAuth("proxy-user", "proxy-password");

            var header = Start().GetProxyAuthorizationHeader().Result;
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("proxy-user:proxy-password")), header?.Value);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Behind an authenticating proxy, both steps of Forgot password (the reset request and the
        /// one-time password) carry the saved proxy pair.
        /// </summary>
        [Fact]
        public void ForgotPasswordSendsTheSavedProxyPair()
        {
            using (var service = new Loopback())
            {
                var credentials = new Loopback.Credentials { ProxyUsername = "proxy-user", ProxyPassword = "proxy-password" };
                var signIn = new MicroServiceAuthenticator(new MicroServiceEndpoint(service.Url), new Loopback.Tokens(), credentials, null);

                signIn.ForgotPassword("demo@example.com").Wait();
                signIn.ConfirmOTP("demo@example.com", "123456").Wait();

                var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("proxy-user:proxy-password"));
                Assert.Equal(new[] { basic, basic }, service.Requests.Select(r => r.Item2["Proxy-Authorization"]));
            }
        }
    }
}
