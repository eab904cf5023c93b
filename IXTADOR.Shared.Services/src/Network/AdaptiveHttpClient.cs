/*
 * Sends HTTP requests through a queue that lets only a fixed number run at once, and gives each
 * request a timeout based on recent durations for the same URI. SendAsync checks the request,
 * queues it with a completion source and starts a worker without awaiting it. Each worker takes
 * one item, waits for a semaphore slot, sends the request, records how long it took and completes
 * the caller's task. GetDynamicTimeout reads the per-URI history that TrackRequestDuration writes,
 * and a disposed flag is checked both on entry and before each send.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Network
{
    public class AdaptiveHttpClient : IHttpClient, IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly SemaphoreSlim _semaphore;
        private readonly ConcurrentQueue<QueuedRequest> _requestQueue;
        /// <summary>
        /// Keyed by the full URI string, query included. Each queue holds recent durations with the
        /// oldest first, trimmed to _maxDurationSamples.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<TimeSpan>> _requestDurations;
        private readonly int _maxConcurrentRequests;
        private readonly TimeSpan _minTimeout;
        private readonly TimeSpan _maxTimeout;
        private readonly int _maxDurationSamples;
        private bool _disposed;

        public const int DefaultMaxDurationSamples = 10;
        private const double SmoothingFactor = 0.2;

        public AdaptiveHttpClient() : this(20, TimeSpan.FromSeconds(15), TimeSpan.FromMinutes(5), DefaultMaxDurationSamples)
        {
        }

        public AdaptiveHttpClient(int maxConcurrentRequests, TimeSpan minTimeout, TimeSpan maxTimeout, int maxDurationSamples)
        {
            // There is no client-level timeout, so HttpClient's default of 100 seconds cannot cut
            // off requests that the per-request token allows to run up to _maxTimeout.
            _httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            // A count of zero or less falls back to 10. A zero timeout falls back to 15 seconds
            // for the minimum or 100 seconds for the maximum, while a negative timeout is kept as
            // given.
            _maxConcurrentRequests = maxConcurrentRequests > 0 ? maxConcurrentRequests : DefaultMaxDurationSamples;
            _minTimeout = minTimeout != TimeSpan.Zero ? minTimeout : TimeSpan.FromSeconds(15);
            _maxTimeout = maxTimeout != TimeSpan.Zero ? maxTimeout : TimeSpan.FromSeconds(100);
            _maxDurationSamples = maxDurationSamples > 0 ? maxDurationSamples : DefaultMaxDurationSamples;
            _semaphore = new SemaphoreSlim(_maxConcurrentRequests, _maxConcurrentRequests);
            _requestQueue = new ConcurrentQueue<QueuedRequest>();
            _requestDurations = new ConcurrentDictionary<string, ConcurrentQueue<TimeSpan>>();
            _disposed = false;
        }

        /// <summary>
        /// Argument and disposal errors are thrown directly. Everything after queuing, timeouts
        /// included, arrives through the returned task.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(AdaptiveHttpClient));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (request.RequestUri == null || string.IsNullOrEmpty(request.RequestUri.ToString()))
                throw new ArgumentException("Request URI cannot be null or empty.", nameof(request));

            var tcs = new TaskCompletionSource<HttpResponseMessage>();
            _requestQueue.Enqueue(new QueuedRequest(request, tcs));
            // Not awaited. Each call starts one worker that handles at most one request, and
            // because the queue is first in, first out, that may be an earlier request than this
            // one.
            ProcessQueueAsync();
            return tcs.Task;
        }

        private async Task ProcessQueueAsync()
        {
            if (_requestQueue.TryDequeue(out var queuedRequest))
            {
                // The item is dequeued before the slot is awaited. When all slots are taken, the
                // request waits here while this worker holds it.
                await _semaphore.WaitAsync();
                try
                {
                    if (_disposed)
                    {
                        queuedRequest.TaskCompletionSource.SetException(new ObjectDisposedException(nameof(AdaptiveHttpClient)));
                        return;
                    }

                    var requestUri = queuedRequest.Request.RequestUri.ToString();
                    var timeout = GetDynamicTimeout(requestUri);

                    using (var cts = new CancellationTokenSource(timeout))
                    {
                        var startTime = DateTime.UtcNow;

                        try
                        {
                            // The response is passed to the caller undisposed, and an error status
                            // code does not throw here; checking it is left to the caller.
                            var response = await _httpClient.SendAsync(queuedRequest.Request, cts.Token);
                            var duration = DateTime.UtcNow - startTime;

                            TrackRequestDuration(requestUri, duration);

                            queuedRequest.TaskCompletionSource.SetResult(response);
                        }
                        catch (OperationCanceledException)
                        {
                            // A timed-out request is recorded as lasting _maxTimeout rather than
                            // the timeout it actually had, which pulls the next timeout for this
                            // URI up toward the maximum.
                            TrackRequestDuration(requestUri, _maxTimeout);
                            queuedRequest.TaskCompletionSource.SetException(
                                new TimeoutException($"Request to {requestUri} timed out after {timeout.TotalSeconds} seconds."));
                        }
                        catch (HttpRequestException ex)
                        {
                            // A network failure completes the task with the original exception and
                            // adds no duration sample.
                            queuedRequest.TaskCompletionSource.SetException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything else, so the caller's task is always completed.
                    queuedRequest.TaskCompletionSource.SetException(ex);
                }
                finally
                {
                    _semaphore.Release();

                    // The slot is released first so that a new worker can take it. SendAsync also
                    // starts one worker per request, so extra workers may find the queue empty and
                    // simply return.
                    if (!_requestQueue.IsEmpty)
                        ProcessQueueAsync();
                }
            }
        }

        /// <summary>
        /// Samples are read oldest first: the oldest gets weight 1, and each newer one gets 0.8
        /// times the weight before it. The weighted mean is then doubled and clamped. For samples
        /// of 2 s then 4 s: (2 + 3.2) / 1.8 ≈ 2.89 s, doubled to about 5.8 s and raised to the 15 s
        /// default minimum.
        /// </summary>
        private TimeSpan GetDynamicTimeout(string requestUri)
        {
            if (string.IsNullOrEmpty(requestUri))
                return _maxTimeout;

            // With no history for the URI, the request gets the longest allowed timeout.
            if (!_requestDurations.TryGetValue(requestUri, out var queue) || queue.IsEmpty)
                return _maxTimeout;

            double weightedSum = 0;
            double weightTotal = 0;
            int count = 0;
            double weight = 1.0;

            foreach (var duration in queue)
            {
                weightedSum += duration.Ticks * weight;
                weightTotal += weight;
                weight *= (1 - SmoothingFactor);
                count++;
                if (count >= _maxDurationSamples)
                    break;
            }

            var averageTicks = weightTotal > 0 ? (long)(weightedSum / weightTotal) : _maxTimeout.Ticks;
            var requestTimeout = averageTicks * 2;

            if (requestTimeout > _maxTimeout.Ticks)
                return _maxTimeout;
            if (requestTimeout < _minTimeout.Ticks)
                return _minTimeout;

            return TimeSpan.FromTicks(requestTimeout);
        }

        private void TrackRequestDuration(string requestUri, TimeSpan duration)
        {
            if (string.IsNullOrEmpty(requestUri))
                return;

            if (!_requestDurations.TryGetValue(requestUri, out var queue))
            {
                queue = new ConcurrentQueue<TimeSpan>();
                _requestDurations.TryAdd(requestUri, queue);
            }

            queue.Enqueue(duration);

            // Removes the oldest samples until no more than _maxDurationSamples remain.
            while (queue.Count > _maxDurationSamples && queue.TryDequeue(out _))
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                // Only the HTTP client is disposed; the semaphore stays usable so waiting workers
                // still wake, and queued requests that have not started see the disposed flag and fail.
                _httpClient.Dispose();
            }
        }

        ~AdaptiveHttpClient()
        {
            Dispose(false);
        }

        private class QueuedRequest
        {
            public HttpRequestMessage Request { get; set; }
            public TaskCompletionSource<HttpResponseMessage> TaskCompletionSource { get; set; }

            public QueuedRequest(HttpRequestMessage request, TaskCompletionSource<HttpResponseMessage> tcs)
            {
                Request = request;
                TaskCompletionSource = tcs;
            }
        }
    }
}
