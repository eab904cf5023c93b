/*
 * Reads a file over HTTP GET, as a stream or as a string, adding a proxy authorization header when
 * the authentication context asks for one. Each read builds its own HttpClient with a five-minute
 * timeout and sends a new request, so nothing is cached between calls. On a failed status the
 * stream read throws, while the string read returns null. Path makes no request.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;

namespace IXTADOR.Shared.Services.Files
{
    public class RemoteFile : IFile
    {
	    /// <summary>
	    /// Used by both read methods as the timeout for the whole request.
	    /// </summary>
	    private static readonly TimeSpan FiveMinutes = new TimeSpan( 0, 5, 0 );
        private readonly string _url;
        private readonly IAuthenticationContext _authenticationContext;
        public DateTime? DateModified { get; }
        public RemoteFile(string url, IAuthenticationContext authenticationContext)
        {
            _url = url;
            _authenticationContext = authenticationContext;
        }
        public async Task<Stream> ReadAsStream(CancellationToken cancellationToken)
        {
	        var query = new HttpClient{Timeout = FiveMinutes};
	        var request = new HttpRequestMessage { RequestUri = new Uri(_url), Method = HttpMethod.Get };
	        // The proxy authorization header is sent when the context requires it.
	        if ( _authenticationContext.HasPoxyAuthentiation )
	        {
		        var proxyAuthHeader = await _authenticationContext.GetProxyAuthorizationHeader();
		        request.Headers.Add( proxyAuthHeader.Name, proxyAuthHeader.Value );
	        }
			var response = await query.SendAsync( request, cancellationToken );
	        // A failed status raises an exception instead of returning the error body as the
	        // stream.
	        response.EnsureSuccessStatusCode();
	        return await response.Content.ReadAsStreamAsync();
        } // ReadAsStream

	    public async Task<string> ReadAsString(CancellationToken cancellationToken)
		{
			using ( var query = new HttpClient { Timeout = FiveMinutes } )
			{
				var request = new HttpRequestMessage { RequestUri = new Uri(_url), Method = HttpMethod.Get };
				if ( _authenticationContext.HasPoxyAuthentiation )
				{
					var proxyAuthHeader = await _authenticationContext.GetProxyAuthorizationHeader();
					request.Headers.Add( proxyAuthHeader.Name, proxyAuthHeader.Value );
				}
				var response = await query.SendAsync( request, cancellationToken );
				// A failed status gives null rather than an exception, so callers must check the
				// result before using it.
				if (response.IsSuccessStatusCode)
				{
					return await response.Content.ReadAsStringAsync();
				}
				return null;
			}
		} // ReadAsString

	    /// <summary>
	    /// Returns the stored URL unchanged without awaiting anything, so the task is already
	    /// complete when it is returned.
	    /// </summary>
	    public async Task<string> Path(CancellationToken cancellationToken)
        {
            return _url;
        } // Path
    } // RemoteFile
}
