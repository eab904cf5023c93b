// Stand-in for Nancy's response helpers, written from their callers in Mitatix.App.SPA.Host.
namespace Nancy
{
    public static class ResponseExtensions
    {
        /// <summary>Sets (or replaces) a header and returns the same response, so calls chain.</summary>
        public static Response WithHeader(this Response response, string header, string value)
        {
            response.Headers[header] = value;
            return response;
        }
    }
}
