using System;

namespace IXTADOR.Shared.Services.JobManager
{
    /// <summary>
    /// Thrown when job takes too long.
    /// </summary>
    /// <remarks>
    /// This is a different exception than natural HTTP errors so that we can needs-be call a cancellation on the server
    /// without re-attempting another HTTP connection.
    /// </remarks>
    public class JobTimeoutException : TimeoutException
    {
        /// <summary>
        /// Its own type so callers can catch a job timeout separately from other TimeoutExceptions.
        /// </summary>
        public JobTimeoutException(string message) : base(message) { }
    }
}
