/*
 * Signs users in against a microservice over JSON HTTP calls, keeps the returned JWT in the token
 * store and the user and proxy credentials in the credential store, and publishes success or
 * failure events through the messenger. Authenticate is the central call: IsSignedIn and
 * GetAuthorizationHeader call it again with the stored credentials whenever the token has expired,
 * so a sign-in survives token expiry without the user. Password reset runs as ForgotPassword, then
 * ConfirmOTP, whose returned access token SubmitNewPassword sends as its Bearer token. Each
 * request gets a Basic Proxy-Authorization header whenever both proxy credentials are stored.
 */
using IXTADOR.Shared.Services.Authentication.Events;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Authentication.Jwt
{
    public class MicroServiceAuthenticator : IAuthenticationContext
    {
        /// <summary>
        /// Turns relative API paths into absolute URLs through GetAbsolutePath.
        /// </summary>
        private readonly MicroServiceEndpoint _serviceUrl;
        private readonly ITokenStore _tokenStore;
        private readonly ICredentialStore _credentialStore;
        private readonly IMessenger _messenger;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Starts empty and is only read and written through CurrentProxyAuthenticationError.
        /// </summary>
        private string _authError = "";

        public MicroServiceAuthenticator(MicroServiceEndpoint microServiceUrl,
                                         ITokenStore tokenStore,
                                         ICredentialStore credentialStore,
                                         IMessenger messenger,
                                         IEnvironment environment = null)
        {
            _serviceUrl = microServiceUrl;
            _tokenStore = tokenStore;
            _credentialStore = credentialStore;
            _messenger = messenger;
            // May be null; then Authenticate and SubmitNewPassword send no user agent or
            // X-UniqueId header.
            _environment = environment;
        }

        public bool SignedInForOfflineUsage
        {
            get {
                // Allows one day of grace past token expiry: a token expiring at 10:00 keeps this
                // true until 10:00 the next day. With no token, expireDate is null and the lifted
                // comparison yields false.
                var expireDate = _tokenStore.Token?.ExpireDate.AddDays(1);
                var now = DateTime.Now;
                return expireDate > now;
            }
        }

        /// <summary>
        /// Requests a password reset code for the email. A 404 is treated like success, so an
        /// unknown address does not throw; any other failure throws with the reason phrase.
        /// </summary>
        public async Task ForgotPassword(string email)
        {
            var url = _serviceUrl.GetAbsolutePath("security/v1/resetPasswordRequest");
            var json = JsonConvert.SerializeObject(new { email = email, useOTP = true });

            using (var client = new HttpClient())
            {
                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");
                // Proxy credentials are read from the store on each call, so changes made through
                // SetProxyAuth apply to the next request.
                if (HasPoxyAuthentiation)
                {
                    var proxyAuthHeader = await GetProxyAuthorizationHeader();
                    client.DefaultRequestHeaders.Add(proxyAuthHeader.Name, proxyAuthHeader.Value);
                }
                var response = await client.PostAsync(url, content);

                if (!response.IsSuccessStatusCode && (response.StatusCode != System.Net.HttpStatusCode.NotFound))
                {
                    throw new Exception(response.ReasonPhrase);
                }
            }
        }

        public async Task<string> ConfirmOTP(string email, string otp)
        {
            var url = _serviceUrl.GetAbsolutePath("security/v1/resetPasswordRequest/withOTP");
            var trimmedOtp = otp.Trim();
            long numericOtp;
            // NumberStyles.None accepts only plain digits, so "012345" is sent as the JSON number
            // 12345 (leading zero lost), while "12a4", "-5" or a value too large for long stays a
            // string.
            object otpValue = long.TryParse(trimmedOtp, NumberStyles.None, CultureInfo.InvariantCulture, out numericOtp)
                ? (object)numericOtp
                : trimmedOtp;
            // The email is lowercased and trimmed here, unlike in ForgotPassword, which sends it
            // unchanged.
            var postBody = JsonConvert.SerializeObject(new { email = email.ToLower().Trim(), otp = otpValue });
            using (var client = new HttpClient())
            {
                HttpContent content = new StringContent(postBody, Encoding.UTF8, "application/json");
                if (HasPoxyAuthentiation)
                {
                    var proxyAuthHeader = await GetProxyAuthorizationHeader();
                    client.DefaultRequestHeaders.Add(proxyAuthHeader.Name, proxyAuthHeader.Value);
                }
                var response = await client.PostAsync(url, content);

                // A 404 falls through to deserialization instead of throwing, so the response body
                // decides the result.
                if (!response.IsSuccessStatusCode && (response.StatusCode != System.Net.HttpStatusCode.NotFound))
                {
                    throw new Exception(response.ReasonPhrase);
                }
                var token = JsonConvert.DeserializeObject<JwtToken>(await response.Content.ReadAsStringAsync());
                if (token != null)
                {
                    return token.AccessToken;
                }
                // An empty string is returned whenever deserialization gives no token.
                return "";
            }
        }


        /// <summary>
        /// Sends the caller-supplied reset token as Bearer, not the stored JWT. On success only the
        /// credential store changes, so later silent re-authentication uses the new password; the
        /// token store is left as it was.
        /// </summary>
        public async Task<AuthenticationResult> SubmitNewPassword(string token, string username, string newPassword, string confirmNewPassword)
        {
            var url = _serviceUrl.GetAbsolutePath("security/v1/user/resetPasswordEvent");
            var json = JsonConvert.SerializeObject(new { newPassword = newPassword, confirmedPassword = confirmNewPassword });

            using (var client = new HttpClient())
            {
                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

                // A per-request message keeps the Authorization and proxy headers off the client
                // defaults.
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(url),
                    Method = HttpMethod.Post,
                    Content = content
                };

                if (HasPoxyAuthentiation)
                {
                    var proxyAuthHeader = await GetProxyAuthorizationHeader();
                    request.Headers.Add(proxyAuthHeader.Name, proxyAuthHeader.Value);
                }

                if (_environment != null)
                {
                    var userAgent = _environment.UserAgent;
                    request.Headers.Add(userAgent.Name, userAgent.Value);

                    var uniqueId = _environment.UniqueId;
                    request.Headers.Add("X-UniqueId", uniqueId);
                }

                request.Headers.Add("Authorization",("Bearer " + token));

                try
                {
                    var response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        // The response body is read and discarded.
                        await response.Content.ReadAsStringAsync();
                        _credentialStore.Password = newPassword;
                        _credentialStore.Username = username;
                        _messenger?.Publish(new AuthenticationSuccessEvent(username));
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // Only a 401 publishes a failure event; other error statuses just return a
                        // failed result.
                        _messenger?.Publish(new AuthenticationFailedEvent("Not authorized", true));
                    }

                    return new AuthenticationResult(response.IsSuccessStatusCode, response.ReasonPhrase);
                }
                catch (Exception e)
                {
                    // Network and other exceptions become a failed result, preferring the inner
                    // exception message.
                    return new AuthenticationResult(false, e.InnerException?.Message?? e.Message);
                }
            }
        }

        /// <summary>
        /// Posts the credentials and, on success, replaces the stored token and remembers the
        /// username and password for later silent re-authentication.
        /// </summary>
        public async Task<AuthenticationResult> Authenticate(string username, string password, bool rememberMe = false)
        {
            var url = _serviceUrl.GetAbsolutePath("security/v1/sessions/create");
            var json = JsonConvert.SerializeObject(new { username = username, password = password });

            using (var client = new HttpClient())
            {
                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(url),
                    Method = HttpMethod.Post,
                    Content = content
                };

                if (HasPoxyAuthentiation)
                {
                    var proxyAuthHeader = await GetProxyAuthorizationHeader();
                    request.Headers.Add(proxyAuthHeader.Name, proxyAuthHeader.Value);
                }

                if (_environment != null)
                {
                    var userAgent = _environment.UserAgent;
                    request.Headers.Add(userAgent.Name, userAgent.Value);

                    var uniqueId = _environment.UniqueId;
                    request.Headers.Add("X-UniqueId", uniqueId);
                }
                try
                {
                    var response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var jwtResponse = await response.Content.ReadAsStringAsync();
                        // PersistToken is assigned before Token, so the flag is already in place
                        // when the store receives the new token.
                        _tokenStore.PersistToken = rememberMe;
                        _tokenStore.Token = JsonConvert.DeserializeObject<JwtToken>(jwtResponse);
                        _credentialStore.Password = password;
                        _credentialStore.Username = username;
                        _messenger?.Publish(new AuthenticationSuccessEvent(username));
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        _messenger?.Publish(new AuthenticationFailedEvent("Not authorized", true));
                    }

                    // The reason phrase is the error text on failure and also accompanies success.
                    return new AuthenticationResult(response.IsSuccessStatusCode, response.ReasonPhrase);
                }
                catch (Exception e)
                {
                    return new AuthenticationResult(false, e.InnerException?.Message?? e.Message);
                }
            }
        }

        /// <summary>
        /// No token means signed out, with no event. An expired token with a missing username or
        /// password publishes a failure event; otherwise the user is signed in again with the
        /// stored PersistToken, keeping the remember-me choice.
        /// </summary>
        public async Task<bool> IsSignedIn()
        {
            if (_tokenStore.Token == null)
            {
                return false;
            }
            if (_tokenStore.Token.IsExpired)
            {
                if (string.IsNullOrWhiteSpace(_credentialStore.Username) ||
                    string.IsNullOrWhiteSpace(_credentialStore.Password))
                {
                    _messenger?.Publish(new AuthenticationFailedEvent("Not authorized", true));
                    return false;
                }
                var authenticationResult = await Authenticate(_credentialStore.Username, _credentialStore.Password, _tokenStore.PersistToken);
                return authenticationResult.IsSuccess;
            }
            return true;
        }

        public bool UserHasRole(string roleNameToCheck)
        {
            if (_tokenStore.Token == null)
            {
                return false;
            }
            if (_tokenStore.Token.IsExpired)
            {
                return false;
            }

            // SuperUser passes every role check.
            if (_tokenStore.Token.FeatureUserRoles.Contains("SuperUser")) return true;

            return _tokenStore.Token.FeatureUserRoles.Contains(roleNameToCheck);
        }

        /// <summary>
        /// Same null and expiry guards as UserHasRole, so an expired token reports false instead of
        /// the stored flag.
        /// </summary>
        public bool IsTCUser()
        {
            if (_tokenStore.Token == null)
            {
                return false;
            }
            if (_tokenStore.Token.IsExpired)
            {
                return false;
            }
            return _tokenStore.Token.IsTCUser;
        }

        public bool IsPreviewUser()
        {
            if (_tokenStore.Token == null)
            {
                return false;
            }
            if (_tokenStore.Token.IsExpired)
            {
                return false;
            }
            return _tokenStore.Token.IsPreviewUser;
        }

        public DateTime? ExpireDate()
        {
            // Returns the expiry even when it has passed; null only when no token is stored.
            return _tokenStore.Token?.ExpireDate;
        }

        /// <summary>
        /// Clears the token and user credentials but keeps the proxy credentials; no awaited work,
        /// so the task completes at once.
        /// </summary>
        public async Task SignOut()
        {
            _tokenStore.Token = null;
            _credentialStore.Username = null;
            _credentialStore.Password = null;
        }

        public bool CanSignOut()
        {
            try
            {
                // Runs IsSignedIn on the thread pool and waits for it; this can include a
                // re-authentication request. Any exception, including the AggregateException that
                // wraps a failed task, gives false.
                return Task.Run(() => IsSignedIn()).Result;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a new list each call, or an empty one when there is no token or no roles.
        /// </summary>
        List<string> IAuthenticationContext.FeatureUserRoles()
            => _tokenStore.Token?.FeatureUserRoles?.ToList() ?? new List<string>();

        public string CurrentUsername => _credentialStore.Username;

        /// <summary>
        /// With no token this throws; an expired token triggers Authenticate with the stored
        /// credentials, throwing its error message on failure. On success Authenticate has replaced
        /// the token, so the header carries the new access token.
        /// </summary>
        public async Task<HttpHeader> GetAuthorizationHeader()
        {
            if (_tokenStore.Token == null)
            {
                throw new AuthenticationFailedException("Not authorized");
            }
            if (_tokenStore.Token.IsExpired)
            {
                var result = await Authenticate(_credentialStore.Username, _credentialStore.Password, _tokenStore.PersistToken);
                if (!result.IsSuccess)
                {
                    throw new AuthenticationFailedException(result.ErrorMessage);
                }
            }
            return new HttpHeader { Name = "Authorization", Value = "Bearer " + _tokenStore.Token.AccessToken };
        }

        public async Task<HttpHeader> GetProxyAuthorizationHeader()
        {
            // Returns null unless both values are set, the same test as HasPoxyAuthentiation.
            // Example: "u" and "p" become "Basic " plus the Base64 of "u:p".
            if (string.IsNullOrEmpty(_credentialStore.ProxyUsername) || string.IsNullOrEmpty(_credentialStore.ProxyPassword))
            {
                return null;
            }
            var basicAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(_credentialStore.ProxyUsername + ":" + _credentialStore.ProxyPassword));

            return new HttpHeader { Name = "Proxy-Authorization", Value = "Basic " + basicAuth };
        }

        public bool HasPoxyAuthentiation
        {
            get { return (!string.IsNullOrEmpty(_credentialStore.ProxyUsername) && !string.IsNullOrEmpty(_credentialStore.ProxyPassword)); }
        }

        public string CurrentProxyAuthenticationError {
            get {
                return _authError;
            }
            set {
            _authError = value;
            }
        }

        /// <summary>
        /// Takes effect on the next request, because every request reads the proxy values from the
        /// store.
        /// </summary>
        public void SetProxyAuth(string username, string password)
        {
            _credentialStore.ProxyUsername = username;
            _credentialStore.ProxyPassword = password;
        }

        /// <summary>
        /// Only publishes the event; the credentials themselves must be supplied through
        /// SetProxyAuth.
        /// </summary>
        public void RequestProxyAuthentication()
        {
            _messenger?.Publish(new ProxyRequiresAuthenticationEvent());
        }
    }
}
