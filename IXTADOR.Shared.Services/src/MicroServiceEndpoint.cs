/*
 * Joins a stored service base with a slash and a relative path, and returns the result as a string
 * or, after parsing, as a Uri.
 */
using System;
using System.Text;

namespace IXTADOR.Shared.Services
{
    public class MicroServiceEndpoint
    {
        private readonly string endpoint;

        public MicroServiceEndpoint(string serviceEndpoint)
        {
            this.endpoint = serviceEndpoint;
        }

        public Uri GetAbsoluteUri(string relativePath)
        {
            return new Uri(string.Format("{0}/{1}", this.endpoint, relativePath));
        }

        public string GetAbsolutePath(string relativePath)
        {
            return string.Format("{0}/{1}", this.endpoint, relativePath);
        }

        public Uri GetAbsoluteUri(string relativePath, params string[] pathParameters)
        {
            StringBuilder sb = new StringBuilder(this.endpoint);
            sb.Append("/");
            sb.AppendFormat(relativePath, pathParameters);

            return new Uri(sb.ToString());
        }
    }
}
