using System;
using System.Net;

namespace IXTADOR.Shared.Services.General.Extensions
{
    /// <summary>
    /// Class ExceptionExtension.
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// Determines whthere the errors is because of lack of internet connection.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns></returns>
        public static bool IsOfflineException(this Exception exception)
        {
            Exception ex = exception;
            bool isOffline = ex is WebException;

            // The whole InnerException chain is walked, so a WebException nested at any depth
            // marks the error as offline.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                isOffline |= (ex is WebException);
            }

            return isOffline;
        }

        /// <summary>
        /// Returns a user friendly version of the exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string NiceMessage(this Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            // Any WebException, including one carrying an HTTP error status, produces the
            // connectivity message instead of the original text.
            return IsOfflineException(exception) ?
                "Could not load the data, please check your internet connection." : exception.Message;
        }
    }
}
