using System;
using System.Net;

namespace Mitatix.App.SPA.Host.Pages
{
    public static class ErrorPage
    {
        public static string InternalServerError(Exception ex) => "<h1>500 Internal Server Error</h1>" + Environment.NewLine + Body(ex);

        public static string NotFoundError(Exception ex) => "<h1>404 Not Found</h1>" + Environment.NewLine + Body(ex);

        public static string BadRequestError(Exception ex) => "<h1>400 Bad Request</h1>" + Environment.NewLine + Body(ex);

        /// <summary>
        /// In debug builds, message and stack trace are HTML-encoded before the line breaks become &lt;br&gt; tags,
        /// so the added tags are not escaped. Other builds show a generic message only.
        /// </summary>
#if DEBUG
        private static string Body(Exception ex) => "<p>" + WebUtility.HtmlEncode(ex.Message) + "</p><p>" + WebUtility.HtmlEncode(ex.StackTrace).Replace(Environment.NewLine, "<br>" + Environment.NewLine) + "</p>";
#else
        private static string Body(Exception ex) => "<p>The request could not be completed.</p>";
#endif

    }
}
