/*
 * Wraps another request interface so that every HTTP call made through it also tracks whether the
 * app is online. Each method records the time of the attempt, forwards the call unchanged to the
 * wrapped interface, and returns its result. On success it sets IsOnline to true and publishes an
 * OnlineMessage. If the failure counts as an offline exception, it sets IsOnline to false and
 * publishes an OfflineMessage. Every exception is rethrown either way. The attempt time and
 * CanRetryConnection let callers space out reconnection attempts by at least 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.MvxMessages;

namespace Mitatix.App.Common.Services
{
    /// <summary>
    /// Decorator pattern applied to IMicroServiceRequestInterface to add the ability
    /// to check connectivity (being online) on certain events
    /// </summary>
    public class ConnectivityManager : IMicroServiceRequestInterface, IConnectivityWatcher
    {
        /// <summary>
        /// Minimum gap between connection attempts that CanRetryConnection enforces. The comparison
        /// is strictly greater than, so exactly 30.0 seconds since the last attempt still gives
        /// false.
        /// </summary>
        private const double CONNECTION_RETRY_SECONDS = 30;

        /// <summary>
        /// Receives every call with the same arguments. This class adds no retries, caching or
        /// payload changes of its own; those belong to the wrapped implementation.
        /// </summary>
        private readonly IMicroServiceRequestInterface _originalRequestInterface;
        /// <summary>
        /// Broadcasts online and offline messages, each carrying this instance as its sender, so
        /// subscribers learn the state without polling IsOnline.
        /// </summary>
        private readonly IMessenger _messenger;

        /// <summary>
        /// Only stores the two dependencies. Nothing touches the network until the first request.
        /// </summary>
        public ConnectivityManager(IMicroServiceRequestInterface originalRequestInterface, IMessenger messenger)
        {
            _originalRequestInterface = originalRequestInterface;
            _messenger = messenger;
        }

        /// <summary>
        /// Counts from the start of the most recent attempt, whatever its outcome. For an attempt
        /// at time t, the value is false until t+30s and true from just after that. Because an
        /// in-flight call has already stamped the time, this stays false while a slow request is
        /// pending.
        /// </summary>
        public bool CanRetryConnection => (DateTime.Now - _lastConnectionAttempt).TotalSeconds > CONNECTION_RETRY_SECONDS;

        /// <summary>
        /// DateTime.MinValue makes the elapsed time huge, so CanRetryConnection is true before any
        /// request has been made.
        /// </summary>
        private DateTime _lastConnectionAttempt = DateTime.MinValue;
        /// <summary>
        /// Starts optimistic: the app counts as online until an offline exception proves otherwise.
        /// Only the request methods below change it.
        /// </summary>
        public bool IsOnline { get; private set; } = true;

        public async Task<T> Request<T>(string relativePath)
        {
            try
            {
                // Stamped before the await, so the time marks when the attempt began. A call that
                // fails or never returns still counts as an attempt for CanRetryConnection.
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Request<T>(relativePath);

                // Any call that returns without throwing counts as proof of connectivity, even
                // after earlier failures.
                IsOnline = true;
                // Published on every successful call, not only when the state changes. Subscribers
                // therefore get one message per request and must tolerate repeats.
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch(Exception e)
            {
                // Only exceptions classified as offline change the state. Any other failure leaves
                // IsOnline as it was and publishes nothing.
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                // A bare throw keeps the original exception and stack trace, so callers handle
                // failures exactly as if they had called the wrapped interface directly.
                throw;
            }
        }


        /// <summary>
        /// Cached-read overload: modifiedDate is passed through untouched, and the wrapped call
        /// decides what it does with it. Connectivity tracking is the same as for plain reads.
        /// </summary>
        public async Task<Cachable<T>> Request<T>(string relativePath, DateTime? modifiedDate)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Request<T>(relativePath, modifiedDate);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Returns the raw HttpResponseMessage. Online is decided only by whether the wrapped call
        /// throws, so a response carrying an error status still sets IsOnline to true here.
        /// </summary>
        public async Task<HttpResponseMessage> Request(string relativePath,
            IDictionary<string, string> headers)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;
                var httpResponse = await _originalRequestInterface.Request(relativePath, headers);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return httpResponse;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// The payload type and the result type are the same T. Type inference picks the
        /// single-type Post overload on the wrapped interface.
        /// </summary>
        public async Task<T> Post<T>(string relativePath, T payload)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Post(relativePath, payload);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;

             }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// The camelCase default of true applies only when this is called through the
        /// ConnectivityManager type. Calls through the interface type go to the explicit
        /// implementation further down.
        /// </summary>
        public async Task<List<T>> SaveData<T>(string relativePath, T payload, bool camelCase = true)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.SaveData(relativePath, payload, camelCase);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Sends a string that is already serialized. The headers default of null applies only to
        /// calls made through this class type, and headers are forwarded as given.
        /// </summary>
        public async Task<HttpResponseMessage> SaveData(string relativePath, string jsonPayload, IDictionary<string, string> headers = null)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.SaveData(relativePath, jsonPayload, headers);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// The retry flag is forwarded, so any retrying happens inside the wrapped call. However
        /// many retries it makes, this method stamps the attempt time and publishes a message only
        /// once.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.DeleteData(relativePath,payload, headers, retry);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Generic delete overload: the payload is handed over unserialized, and the wrapped
        /// interface is left to encode it.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.DeleteData(relativePath, payload, headers, retry);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// String-payload PUT. Tracking works the same way as in the other methods, and the retry
        /// flag passes through to the wrapped call.
        /// </summary>
        public async Task<HttpResponseMessage> PutData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.PutData(relativePath, payload, headers, retry);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Generic PUT counterpart. An offline failure here flips IsOnline just like a failed read,
        /// so writes and reads share one connectivity state.
        /// </summary>
        public async Task<HttpResponseMessage> PutData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.PutData(relativePath, payload, headers, retry);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }
        /// <summary>
        /// Response type T2 can differ from payload type T, so both type arguments are passed
        /// explicitly to keep the two-type overload selected.
        /// </summary>
        public async Task<T2> Post<T2, T>(string relativePath, T payload)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Post<T2, T>(relativePath, payload);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Two-type PUT. Like Post&lt;T2, T&gt;, it names both type arguments so the wrapped
        /// interface's matching overload is chosen.
        /// </summary>
        public async Task<T2> Put<T2, T>(string relativePath, T payload)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Put<T2, T>(relativePath, payload);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        #region IMicroServiceRequestInterface

        /// <summary>
        /// Explicit interface implementations: these run whenever the object is called through an
        /// IMicroServiceRequestInterface reference, even where a public method with the same
        /// signature exists above. Both copies must stay in step, or behavior will depend on the
        /// variable's static type.
        /// </summary>
        async Task<T> IMicroServiceRequestInterface.Request<T>(string relativePath)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Request<T>(relativePath);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit version of the headers read. A returned response sets IsOnline to true whatever
        /// status it carries.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.Request(string relativePath,
            IDictionary<string, string> headers)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Request(relativePath, headers);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit cached read. This takes precedence over the public overload for interface
        /// callers, and modifiedDate is forwarded unchanged.
        /// </summary>
        async Task<Cachable<T>> IMicroServiceRequestInterface.Request<T>(string relativePath, DateTime? modifiedDate)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.Request<T>(relativePath, modifiedDate);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }
        /// <summary>
        /// The explicit Post names T so the single-type overload is called. The result therefore
        /// has the same type as the payload.
        /// </summary>
        async Task<T> IMicroServiceRequestInterface.Post<T>(string relativePath, T payload)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;
                var result = await _originalRequestInterface.Post<T>(relativePath, payload);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// No default for camelCase is declared here, so the value comes from the caller or from
        /// the interface's own declaration.
        /// </summary>
        async Task<List<T>> IMicroServiceRequestInterface.SaveData<T>(string relativePath, T payload, bool camelCase)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.SaveData(relativePath, payload, camelCase);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit string-payload save. The headers may be null, and they are passed through
        /// unchanged.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.SaveData(string relativePath, string jsonPayload, IDictionary<string, string> headers)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.SaveData(relativePath, jsonPayload, headers);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit generic PUT. The stamp-forward-publish sequence matches the public overload.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.PutData<T>(string relativePath, T payload, IDictionary<string, string> headers, bool retry)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.PutData(relativePath, payload, headers, retry);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit string PUT. Retry handling stays with the wrapped interface, so one attempt
        /// stamp covers all inner retries.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.PutData(string relativePath, string payload, IDictionary<string, string> headers,
            bool retry)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.PutData(relativePath, payload, headers, retry);

                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// PutCachable has no public counterpart in this class, so it is reachable only through the
        /// interface type. Its connectivity handling is still the same.
        /// </summary>
        async Task<Cachable<T>> IMicroServiceRequestInterface.PutCachable<T>(string relativePath, T payload, DateTime? modifiedDate)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.PutCachable(relativePath, payload, modifiedDate);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit generic delete. An offline exception publishes OfflineMessage before being
        /// rethrown to the caller.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers,
            bool retry)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.DeleteData(relativePath, payload, headers, retry);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Explicit string delete. This has the same flow as its public twin and is chosen for
        /// interface-typed callers.
        /// </summary>
        async Task<HttpResponseMessage> IMicroServiceRequestInterface.DeleteData(string relativePath, string payload, IDictionary<string, string> headers,
            bool retry)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.DeleteData(relativePath, payload, headers, retry);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        /// <summary>
        /// Cached delete is reachable only through the interface. modifiedDate is forwarded, and a
        /// Cachable result counts as an online success like any other.
        /// </summary>
        async Task<Cachable<T>> IMicroServiceRequestInterface.DeleteData<T>(string relativePath, T payload, DateTime? modifiedDate)
        {
            try
            {
                _lastConnectionAttempt = DateTime.Now;

                var result = await _originalRequestInterface.DeleteData(relativePath, payload, modifiedDate);
                IsOnline = true;
                _messenger.Publish(new OnlineMessage(this));

                return result;
            }
            catch (Exception e)
            {
                if (e.IsOfflineException())
                {
                    IsOnline = false;
                    _messenger.Publish(new OfflineMessage(this));
                }

                throw;
            }
        }

        #endregion
    }
}
