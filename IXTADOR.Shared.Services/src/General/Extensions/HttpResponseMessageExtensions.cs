using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static DateTime? GetModifiedDate(this HttpResponseMessage response)
        {
            // Only the first value of the custom header is used; when the header is missing the
            // result is null.
            var dateModified = response.Headers.FirstOrDefault(x => x.Key == "X-Date-Modified").Value?.FirstOrDefault();

            return dateModified != null ? Parsing.UnixDateTimeConverter.DateFromString(dateModified) : (DateTime?)null;
        }

        public static bool IsSuccessStatusCode(this HttpStatusCode httpStatusCode)
        {
            // Only the upper bound is checked, so 1xx codes also count as success here.
            return (int)httpStatusCode < 300;
        }

        public static async Task ThrowIfNotSuccess(this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (!response.IsSuccessStatusCode)
            {
                // The response body is read into the exception message so that callers see the
                // server's error text.
                var errorMessage = await response.GetErrorMessageAsync().ConfigureAwait(false);
                throw new HttpRequestException(errorMessage);
            }
        }

        /// <summary>
        /// Gets the error message of the response, including the the first 1000 characters of the content.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="maxContentLength">Max length of the content.</param>
        /// <returns>An string describing the error. The error includes the reason phrase, 
        /// the status code and the first 1000 chacters of the content including poiting to the request url.</returns>
        public static async Task<string> GetErrorMessageAsync(this HttpResponseMessage response, int maxContentLength = 1000)
        {
            if (response == null)
            {
                return "Unknown error: HttpResponseMessage is null";
            }
            var statusCode = response.StatusCode;
            var reason = response.ReasonPhrase ?? "Unknown status";
            var statusCodeString = $"({(int)statusCode} {statusCode})";

            var sb = new StringBuilder();
            sb.Append(reason);
            sb.Append(" ");
            sb.Append(statusCodeString);

            string content = "";
            string uri = "";

            try
            {
                if (response.Content != null)
                {
                    content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // Truncate content if necessary
                    if (content.Length > maxContentLength)
                    {
                        // The limit applies before trimming, so the result can hold up to
                        // maxContentLength characters plus the marker.
                        content = content.Substring(0, maxContentLength) + "... (truncated)";
                    }

                    // Remove leading and trailing whitespace
                    content = content.Trim();
                }

                if (response.RequestMessage?.RequestUri != null)
                {
                    // Only the path is kept; the host and query string are left out of the
                    // message.
                    uri = response.RequestMessage.RequestUri.AbsolutePath;
                }
            }
            catch (Exception contentEx)
            {
                // If content reading fails, report the failure instead
                content = "Failed to read content: " + contentEx.Message;
            }

            if (!string.IsNullOrEmpty(content))
            {
                sb.AppendLine();
                sb.Append(content);
            }

            if (!string.IsNullOrEmpty(uri))
            {
                sb.AppendLine();
                sb.Append(uri);
            }

            return sb.ToString();
        }
    }
}
