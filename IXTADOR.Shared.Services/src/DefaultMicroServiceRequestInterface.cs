/*
 * Sends GET, POST, PUT and DELETE requests to a micro-service endpoint, normalising each relative
 * path and resolving it to an absolute URI through MicroServiceEndpoint. The public methods
 * serialise payloads to JSON and pass them to a retry wrapper, or, for PutData and DeleteData with
 * retry false, straight to an Actual* sender. Each Actual* method builds one HttpRequestMessage,
 * adds authorization, proxy, environment and caller headers in that order, and sends it through
 * the shared IHttpClient. The retry wrappers make at most two attempts, waiting RetryDelayTime
 * before the second. They retry on a 500 or a cancelled send, and some also on
 * HttpRequestException; other failures become HttpNotFound, HttpFailureResponse or
 * HttpRequestException. Typed results go through To<T>, which returns the raw response, builds a
 * Cachable from the modified date and body, or parses the body with _parser.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using IXTADOR.Shared.Services.Network;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using IXTADOR.Shared.Services.Authentication;
using System.Text;
using IXTADOR.Shared.Services.General.Extensions;
using System.Runtime.ExceptionServices;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.General.Parsing;
using System.Linq;
using System.Reflection;

namespace IXTADOR.Shared.Services {
	/// <summary>
	/// This implements the logic to communicate with a micro-service via its REST api.
	/// </summary>
	public class DefaultMicroServiceRequestInterface:IMicroServiceRequestInterface, IDisposable
	{
		/// <summary>
		/// Sends every request. Dispose disposes it, whichever constructor supplied it.
		/// </summary>
		private readonly IHttpClient _httpClient;
		private readonly MicroServiceEndpoint _endpoint;
		/// <summary>
		/// Consulted on every send for authorization and proxy headers, and told to request proxy
		/// authentication when a response is 407.
		/// </summary>
		private readonly IAuthenticationContext _authenticationContext;
		/// <summary>
		/// Null when the two-argument constructor is used or a null is passed in; each Actual*
		/// method checks for null before adding user-agent and X-UniqueId.
		/// </summary>
		private readonly IEnvironment _environment;
		/// <summary>
		/// Parses response bodies in To&lt;T&gt; and is handed to HttpFailureResponse; request
		/// bodies are serialised by a fresh JsonResponseParser instead.
		/// </summary>
		private readonly IResponseParser _parser;
		
		/// <summary>
		/// In milliseconds, as Task.Delay takes them, so the single retry in each wrapper starts
		/// about 10 seconds after the failed attempt.
		/// </summary>
		private static readonly int RetryDelayTime = 10000;

		private string confirmUrlFormat(string url){
			// this takes care of any formatting whether entered by dev or parsed from standard resource: for example route.href

			if(url.Contains("://")){
				url = url.Replace("://", ":///");
			}
			// Only one leading slash is removed: "/users//5" becomes "users//5" here and "users/5"
			// after the Replace.
			if(url.StartsWith("/")){
				url = url.Substring(1);
			}

			// For the inputs traced above, running this again on its own output returns the same
			// string. That matters because the retry paths apply it again to paths that are
			// already formatted.
			return url.Replace("//", "/");
		}
		/// <summary>
		/// Chains to the two-argument constructor, which sets _endpoint and _authenticationContext
		/// and creates a default client and parser. This body then replaces both with the supplied
		/// ones and stores the environment.
		/// </summary>
		public DefaultMicroServiceRequestInterface(MicroServiceEndpoint endpoint,
			IAuthenticationContext authenticationContext,
			IEnvironment environment,
			IResponseParser parser,
			IHttpClient httpClient)
			:this(endpoint, authenticationContext)
		{
			// httpClient is the only argument checked. A null endpoint, context or parser is
			// stored as given, and a null environment just drops the environment headers.
			if (httpClient == null) {
				throw new ArgumentNullException ("httpClient");
			}


			_httpClient = httpClient;
			_environment = environment;
			_parser = parser;
		}

		/// <summary>
		/// This constructor sends through its own AdaptiveHttpClient and leaves _environment null.
		/// Without _environment, requests are sent with no user-agent or X-UniqueId headers.
		/// </summary>
		public DefaultMicroServiceRequestInterface(MicroServiceEndpoint endpoint,
			IAuthenticationContext authenticationContext)
		{

			// When the five-argument constructor chains here, it overwrites these two defaults
			// straight after.
			_httpClient = new AdaptiveHttpClient ();
			_parser = new JsonResponseParser ();
			_endpoint = endpoint;
			_authenticationContext = authenticationContext;
		}

		/// <summary>
		/// Same defaults as the two-argument constructor, but with an environment, so user-agent
		/// and X-UniqueId headers are sent when it is not null.
		/// </summary>
		public DefaultMicroServiceRequestInterface(MicroServiceEndpoint endpoint,
			IAuthenticationContext authenticationContext,
			IEnvironment environment)
		{

			_httpClient = new AdaptiveHttpClient ();
			_parser = new JsonResponseParser ();
			_endpoint = endpoint;
			_authenticationContext = authenticationContext;
			_environment = environment;
		}

		/// <summary>
		/// Disposes the held client even when the caller supplied it, so this object owns the
		/// client from construction on.
		/// </summary>
		public void Dispose()
		{
			_httpClient?.Dispose();
		}

		#region RequestMethods
		public async Task<T> Request<T>(string relativePath){
			// The retry method formats the path again, which leaves an already formatted path
			// unchanged.
			return await RequestWithRetry<T>(confirmUrlFormat(relativePath));
		}

		/// <summary>
		/// Without a date, a plain GET is sent. With one, an X-Date-Modified header goes along, and
		/// a 304 reply becomes a Cachable with no data and false for its third argument.
		/// </summary>
		public async Task<Cachable<T>> Request<T>(string relativePath, DateTime? modifiedDate){
			if (modifiedDate == null) {
				return await RequestWithRetry<Cachable<T>>(confirmUrlFormat(relativePath));
			} else {
				// The header value is the ToString of whatever UnixDateTimeConverter.ValueFromDate
				// returns for the date.
				Dictionary<string, string> headers = new Dictionary<string, string> { { "X-Date-Modified", UnixDateTimeConverter.ValueFromDate(modifiedDate.Value).ToString() } };
				return await RequestWithRetry<Cachable<T>>(confirmUrlFormat(relativePath), headers);
			}
		}

		/// <summary>
		/// The payload is serialised by a new JsonResponseParser rather than _parser and POSTed
		/// through the retry wrapper. To&lt;Tout&gt; then parses the reply body.
		/// </summary>
		public async Task<Tout> Post<Tout, Tin>(string relativePath, Tin payload){
			string jsonData = new JsonResponseParser ().SerializeData (payload, true);
			return await SaveDataWithRetry<Tout>(confirmUrlFormat(relativePath), jsonData);
		}

		/// <summary>
		/// Same as the two-type Post, but the reply is read back as the payload type T.
		/// </summary>
		public async Task<T> Post<T>(string relativePath, T payload)
		{
			string jsonData = new JsonResponseParser ().SerializeData(payload, true);
			return await SaveDataWithRetry<T>(confirmUrlFormat(relativePath), jsonData);
		}

		/// <summary>
		/// A null payload sends a POST with no body; otherwise camelCase is passed to the
		/// serialiser. The reply is parsed as List&lt;T&gt;, not T.
		/// </summary>
		public async Task<List<T>> SaveData<T>(string relativePath, T payload, bool camelCase = false)
		{
			string jsonData = null;



			if (payload != null) {
				jsonData = new JsonResponseParser ().SerializeData (payload, true, camelCase);
			}

			return await SaveDataWithRetry<List<T>>(confirmUrlFormat(relativePath), jsonData);
		}

		/// <summary>
		/// Returns the raw response for a success, 304, 410 or 307 status; the caller receives it
		/// undisposed.
		/// </summary>
		public async Task<HttpResponseMessage> Request(string relativePath, IDictionary<string, string> headers){
			return await RequestWithRetry(confirmUrlFormat(relativePath), headers);
		}

		/// <summary>
		/// Returns the raw response only for a success or a 304; every other outcome follows
		/// SaveDataWithRetry's rules.
		/// </summary>
		public async Task<HttpResponseMessage> SaveData(string relativePath, string jsonPayload, IDictionary<string, string> headers)
		{
			return await SaveDataWithRetry(confirmUrlFormat(relativePath), jsonPayload, headers);
		}

		/// <summary>
		/// Serialises with camelCase false and forwards to the string PutData, which formats the
		/// path a second time. retry chooses between PutWithRetry and a single send whose status is
		/// not checked.
		/// </summary>
		public async Task<HttpResponseMessage> PutData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry=true)
		{
			string jsonData = new JsonResponseParser ().SerializeData(payload, camelCase: false);

			return await PutData(confirmUrlFormat(relativePath), jsonData, headers, retry);
		}

		/// <summary>
		/// Uses the retrying PutData, so only a 2xx response reaches To&lt;TOut&gt;. The using
		/// block disposes the response after its body has been parsed.
		/// </summary>
		public async Task<TOut> Put<TOut, TPayload>(string relativePath, TPayload payload){
			string jsonData = new JsonResponseParser ().SerializeData(payload, true);
			using (var response = await PutData(confirmUrlFormat(relativePath), jsonData))
			{
				return await To<TOut>(response);
			}
		}


		/// <summary>
		/// With retry false, ActualPutData's response is returned whatever its status: no exception
		/// is raised for an error status, so the caller must check it.
		/// </summary>
		public Task<HttpResponseMessage> PutData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry=true) {
			if (retry) {
				return PutWithRetry(confirmUrlFormat(relativePath), payload, headers);
			} else {
				return ActualPutData (confirmUrlFormat(relativePath), payload, headers);
			}
		}

		/// <summary>
		/// Like the cachable Request, an X-Date-Modified header is added only when modifiedDate has
		/// a value. PutWithRetry&lt;T&gt; also accepts 304, 410 and 307 before To&lt;T&gt; builds
		/// the Cachable.
		/// </summary>
		public async Task<Cachable<T>> PutCachable<T>(string relativePath, T payload, DateTime? modifiedDate)
		{
			string jsonPayload = new JsonResponseParser ().SerializeData(payload, true);
			if (modifiedDate == null) {
				return await PutWithRetry<Cachable<T>>(confirmUrlFormat(relativePath), jsonPayload);
			} else {
				Dictionary<string, string> headers = new Dictionary<string, string> { { "X-Date-Modified", UnixDateTimeConverter.ValueFromDate(modifiedDate.Value).ToString() } };
				return await PutWithRetry<Cachable<T>>(confirmUrlFormat(relativePath), jsonPayload, headers);
			}
		}

		/// <summary>
		/// The payload always goes through the serialiser, even when null; the cachable overload
		/// below sends no body for a null payload.
		/// </summary>
		public async Task<HttpResponseMessage> DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true) {
			string jsonPayload = new JsonResponseParser ().SerializeData(payload, camelCase: false);
			return await DeleteData(confirmUrlFormat(relativePath), jsonPayload, headers, retry);
		}

		/// <summary>
		/// retry selects DeleteWithRetry, which throws on any non-2xx status, or a single
		/// ActualDeleteData send whose response is returned without a status check.
		/// </summary>
		public Task<HttpResponseMessage> DeleteData(string relativePath, string payload, IDictionary<string, string> headers, bool retry=true) {
			if (retry) {
				return DeleteWithRetry(confirmUrlFormat(relativePath), payload, headers);
			} else {
				return ActualDeleteData (confirmUrlFormat(relativePath), payload, headers);
			}
		}

		/// <summary>
		/// A null payload sends a DELETE without a body. DeleteWithRetry&lt;T&gt; reads the reply,
		/// so a 304 yields a Cachable with no data and a success yields one holding the parsed
		/// body.
		/// </summary>
		public async Task<Cachable<T>> DeleteData<T>(string relativePath, T payload, DateTime? modifiedDate) {
			string jsonPayload = null;
			if (payload != null) {
				jsonPayload = new JsonResponseParser ().SerializeData(payload, true, false);
			}
			if (modifiedDate == null) {
				return await DeleteWithRetry<Cachable<T>>(confirmUrlFormat(relativePath), jsonPayload);
			} else {
				Dictionary<string, string> headers = new Dictionary<string, string> { { "X-Date-Modified", UnixDateTimeConverter.ValueFromDate(modifiedDate.Value).ToString() } };
				return await DeleteWithRetry<Cachable<T>>(confirmUrlFormat(relativePath), jsonPayload, headers);
			}
		}
		#endregion

		#region RequestWithRetry
		/// <summary>
		/// Makes at most two GET attempts. The first call has isRetry false. A 500, a cancelled
		/// send or an HttpRequestException triggers one recursive call with isRetry true, which
		/// first waits RetryDelayTime. If that call fails the same way, it rethrows, or throws
		/// HttpRequestRetryExceeded for a 500. Example: 500 then 500 ends in
		/// HttpRequestRetryExceeded about 10 seconds after the first reply.
		/// </summary>
		async Task<HttpResponseMessage> RequestWithRetry(string relativePath, IDictionary<string, string> headers = null, bool isRetry = false){

			HttpResponseMessage response = null;

			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}

			DateTime Createtime = DateTime.Now;
			try
			{
				response = await ActualRequest(confirmUrlFormat(relativePath), headers);

				// RedirectKeepVerb is 307. These four outcomes are returned undisposed so the
				// caller can read the status itself.
				if (response.IsSuccessStatusCode || response.StatusCode==System.Net.HttpStatusCode.NotModified || response.StatusCode==System.Net.HttpStatusCode.Gone || response.StatusCode==System.Net.HttpStatusCode.RedirectKeepVerb)
				{
					return response;
				}
				else if (response.StatusCode == System.Net.HttpStatusCode.NotFound){
					isRetry = true;

					// The message is the reason phrase followed directly by the request URI.
					throw new HttpNotFound(response.ReasonPhrase + response.RequestMessage.RequestUri);
				}
				else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError){
					// call recursively
					if (isRetry == true) {
						isRetry = true;
						throw new HttpRequestRetryExceeded (response);
					} else {
						// The retry's result or exception replaces this attempt's; the first
						// response is never returned.
						return await RequestWithRetry (confirmUrlFormat(relativePath), headers, true);
					}
				}
				else {
					// Setting isRetry before throwing makes the HttpRequestException handler below
					// rethrow instead of retrying, so a status such as 400 or 401 fails on the
					// first attempt.
					isRetry = true;

					throw new HttpRequestException(response.ReasonPhrase + response.RequestMessage.RequestUri);
				}
			}
			catch (TaskCanceledException te)
			{
				// Reached for a cancelled send on either attempt. On the first it triggers the
				// single retry; on the second it propagates.
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					// SourceException is the captured exception object itself, so this throws the
					// same instance the catch received.
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await RequestWithRetry (confirmUrlFormat(relativePath), headers, true);
				}
			}
			catch (HttpRequestException hre)
			{
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = hre as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await RequestWithRetry (confirmUrlFormat(relativePath), headers, true);
				}
			}
		}


		/// <summary>
		/// Same status handling and two-attempt limit as the untyped version. A success, 304, 410
		/// or 307 is converted by To&lt;T&gt;, and the response is disposed when the using block
		/// exits.
		/// </summary>
		async Task<T> RequestWithRetry<T>(string relativePath, IDictionary<string, string> headers = null, bool isRetry = false)
		{
			HttpResponseMessage response = null;

			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}

			DateTime Createtime = DateTime.Now;
			try
			{
				response = await ActualRequest(confirmUrlFormat(relativePath), headers);

				// The recursive retry runs inside this block, so the first response stays
				// undisposed until the retry has finished.
				using (response)
				{
					if (response.IsSuccessStatusCode || (int)response.StatusCode == 304 || (int)response.StatusCode == 410 || (int)response.StatusCode == 307)
					{
						return await To<T>(response);
					}
					else if ((int)response.StatusCode == 404)
					{
						isRetry = true;

						throw new HttpNotFound(response.ReasonPhrase + response.RequestMessage.RequestUri);
					}
					else if ((int)response.StatusCode == 500){
						// call recursively
						if (isRetry == true) {
							isRetry = true;
							throw new HttpRequestRetryExceeded (response);
						} else {
							return await RequestWithRetry<T> (confirmUrlFormat(relativePath), headers, true);
						}
					} 
					else {
						// As in the untyped version, isRetry is set so the handler below rethrows
						// rather than retries.
						isRetry = true;
						throw new HttpRequestException(response.ReasonPhrase + response.RequestMessage.RequestUri);
					}
				}
			} catch (TaskCanceledException te) 
			{
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await RequestWithRetry<T> (confirmUrlFormat(relativePath), headers, true);
				}
			}
			catch (HttpRequestException hre) {
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = hre as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await RequestWithRetry<T> (confirmUrlFormat(relativePath), headers, true);

				}
			}
		}

		/// <summary>
		/// POST counterpart with a narrower accepted set: only a success or a 304 is returned. It
		/// catches only TaskCanceledException, so an HttpRequestException from the send propagates
		/// at once, and a 500 is the only status retried.
		/// </summary>
		async Task<HttpResponseMessage> SaveDataWithRetry(string relativePath, string jsonPayload, 
			IDictionary<string, string> headers = null, bool isRetry = false)
		{
			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}

			try {
				var response = await ActualSaveData(confirmUrlFormat(relativePath), jsonPayload, headers);

				if (response.IsSuccessStatusCode || (int)response.StatusCode == 304)
				{
					return response;
				}
				else if ((int)response.StatusCode == 404){
					isRetry = true;
					// Unlike the GET wrappers, a space separates the reason phrase from the URI in
					// this message.
					throw new HttpNotFound(response.ReasonPhrase + " " + response.RequestMessage.RequestUri);
				}
				else if ((int)response.StatusCode == 500){
					if (isRetry == true) {
						isRetry = true;
						throw new HttpRequestRetryExceeded(response);
					} else {
						return await SaveDataWithRetry (relativePath: confirmUrlFormat(relativePath), jsonPayload: jsonPayload, headers: headers, isRetry: true);
					}
				}
				else {
					// Any other status reads the body as the failure reason; if the read fails,
					// reason is null. HttpFailureResponse receives the response, that reason and
					// _parser.
					string reason;
					try {

						reason = await response.Content.ReadAsStringAsync ();

					} catch (Exception) {
						reason = null;
					}

					throw new HttpFailureResponse(response, reason, this._parser);
				}
			} catch (TaskCanceledException te) {
				if (isRetry) {
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture (ex).SourceException;
				} else {
					// call recursively
					return await SaveDataWithRetry (
						relativePath: confirmUrlFormat(relativePath),
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
				}
			}
		}

		/// <summary>
		/// Typed POST with the same two-attempt rule. Only a success or a 304 is accepted, so a 410
		/// or 307 ends in HttpFailureResponse here, although the typed GET, PUT and DELETE wrappers
		/// accept them.
		/// </summary>
		async Task<T> SaveDataWithRetry<T>(string relativePath, string jsonPayload,
			IDictionary<string, string> headers = null, bool isRetry = false)
		{
			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}
			HttpResponseMessage response = null;


			try {
				response = await ActualSaveData (confirmUrlFormat(relativePath), jsonPayload, headers);

				// The response is disposed after To<T> or the throw. The recursive retry also runs
				// inside this block.
				using (response) {
					if (response.IsSuccessStatusCode || (int)response.StatusCode == 304) {
						return await To<T> (response);
					} else if ((int)response.StatusCode == 404) {
						throw new HttpNotFound (response.ReasonPhrase + " " + response.RequestMessage.RequestUri);
					} else if ((int)response.StatusCode == 500) {
						if (isRetry == true) {
							throw new HttpRequestRetryExceeded (response);
						} else {
							return await SaveDataWithRetry<T> (
								relativePath: confirmUrlFormat(relativePath),
								jsonPayload: jsonPayload, 
								headers: headers, 
								isRetry: true);
						}
						
					} else {

						// A body that can't be read counts as no reason, so the read error doesn't
						// replace the HTTP failure.
						string reason;
						try {

							reason = await response.Content.ReadAsStringAsync ();

						} catch (Exception) {
							reason = null;
						}

						if (String.IsNullOrEmpty (reason)) {
							string error = response.ReasonPhrase + " " + 
								response.RequestMessage.RequestUri;
						} else {
							string error = reason + " " + System.Environment.NewLine +
								response.ReasonPhrase + " " +
								response.RequestMessage.RequestUri;
						}

						throw new HttpFailureResponse (response, reason, this._parser);
					}
				}
			} catch (TaskCanceledException te) {
				if (isRetry) {
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture (ex).SourceException;
				} else {
					// call recursively
					return await SaveDataWithRetry<T> (
						relativePath: confirmUrlFormat(relativePath),
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
				}
			}
		}
		#endregion

		#region ActualDataMethods
		/// <summary>
		/// Headers are added in a fixed order: authorisation (when signed in) and proxy
		/// authorisation (when set), then environment headers, then caller headers. Caller
		/// headers go in last and are added, not replaced.
		/// </summary>
		private async Task<HttpResponseMessage> ActualRequest (string relativePath, IDictionary<string, string> headers) {

			// Each Actual* method builds a fresh HttpRequestMessage for every attempt, because a
			// request message can be sent only once.
			var requestUri = _endpoint.GetAbsoluteUri(relativePath);

			HttpRequestMessage request = new HttpRequestMessage(){
				RequestUri = requestUri,
				Method = HttpMethod.Get
			};
			// An anonymous request carries no Authorization header; proxy authorisation is added
			// whenever it is set, signed in or not.
			if(await _authenticationContext.IsSignedIn()){
				var header = await _authenticationContext.GetAuthorizationHeader();
				request.Headers.Add(header.Name, header.Value);
			}
			if(_authenticationContext.HasPoxyAuthentiation){
				var proxyHeader =await _authenticationContext.GetProxyAuthorizationHeader();
				request.Headers.Add(proxyHeader.Name, proxyHeader.Value);
			}
			if (_environment!=null) {
				var userAgentHeader = _environment.UserAgent;
				request.Headers.Add(userAgentHeader.Name, _environment.UserAgent.Value);
				var uniqueId = _environment.UniqueId;
				request.Headers.Add("X-UniqueId", uniqueId);
			}
			// HttpRequestHeaders.Add validates names, so a content header such as Content-Type
			// passed here throws InvalidOperationException instead of being set.
			if(headers!=null){
				foreach (var item in headers)
				{
					request.Headers.Add(item.Key, item.Value);
				}
			}
				
			using (request) {
				// A 407 asks the authentication context for proxy credentials, but the response is
				// still returned. The retry wrappers treat it as an ordinary failure and do not
				// resend it.
				var response = await _httpClient.SendAsync(request);
				if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired) {
					_authenticationContext.RequestProxyAuthentication ();
				}
				return response;
			}

		}

		/// <summary>
		/// POST sender built like ActualRequest, but it may carry a body. When jsonPayload is null,
		/// the request goes out with no content at all.
		/// </summary>
		private async Task<HttpResponseMessage> ActualSaveData (string relativePath, string jsonPayload, IDictionary<string, string> headers) {
			
			StringContent content = null;
			if (jsonPayload != null) {
				// Encoded as UTF-8 with media type application/json; the Content-Type header
				// belongs to the content, not to the request headers.
				content = new StringContent (jsonPayload, Encoding.UTF8, "application/json");
			}

			Uri requestUri = _endpoint.GetAbsoluteUri(relativePath);

			HttpRequestMessage request = new HttpRequestMessage (){
				RequestUri = requestUri,
				Method = HttpMethod.Post,
				Content = content
			};

			if (await _authenticationContext.IsSignedIn()) {
				var header = await _authenticationContext.GetAuthorizationHeader();

				request.Headers.Add(header.Name, header.Value);
			}
			if (_authenticationContext.HasPoxyAuthentiation) {
				var proxyHeader = await _authenticationContext.GetProxyAuthorizationHeader();
				request.Headers.Add(proxyHeader.Name, proxyHeader.Value);
			}
			if (_environment!=null) {
				var userAgentHeader = _environment.UserAgent;
				request.Headers.Add(userAgentHeader.Name, userAgentHeader.Value);
				var uniqueId = _environment.UniqueId;
				request.Headers.Add("X-UniqueId", uniqueId);
			}

			if(headers!=null){
				foreach (var item in headers)
				{
					request.Headers.Add(item.Key, item.Value);
				}
			}

			using (request) {
				var response = await _httpClient.SendAsync(request);

				if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired) {
					_authenticationContext.RequestProxyAuthentication ();
				}
				return response;

			}
		}

		/// <summary>
		/// DELETE sender built the same way as ActualSaveData, including the optional JSON body.
		/// Header order and 407 handling match ActualRequest.
		/// </summary>
		private async Task<HttpResponseMessage> ActualDeleteData(string relativePath, string jsonPayload, IDictionary<string, string> headers){
			StringContent content = null;
			if (jsonPayload != null) {
				content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
			}
			var requestUri = _endpoint.GetAbsoluteUri(relativePath);

			HttpRequestMessage request = new HttpRequestMessage () {
				RequestUri = requestUri,
				Method = HttpMethod.Delete,
				Content = content
			};

			if(await _authenticationContext.IsSignedIn()){
				var header = await _authenticationContext.GetAuthorizationHeader();

				request.Headers.Add(header.Name, header.Value);
			}
			if(_authenticationContext.HasPoxyAuthentiation){
				var proxyHeader = await _authenticationContext.GetProxyAuthorizationHeader();
				request.Headers.Add(proxyHeader.Name, proxyHeader.Value);
			}
			if(_environment !=null){
				var userAgentHeader = _environment.UserAgent;
				request.Headers.Add(userAgentHeader.Name, _environment.UserAgent.Value);
				var uniqueId = _environment.UniqueId;
				request.Headers.Add("X-UniqueId", uniqueId);
			}

			if(headers!=null){
				foreach (var item in headers)
				{
					request.Headers.Add(item.Key, item.Value);
				}
			}

			using (request) {
				var response = await _httpClient.SendAsync(request);

				if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired) {
					_authenticationContext.RequestProxyAuthentication ();
				}
				return response;
			}
		}

		/// <summary>
		/// Picks one of three conversions from the type argument: the response itself, a Cachable
		/// built by reflection, or the body parsed by _parser as T. It reads the body at most once
		/// and does not dispose the response.
		/// </summary>
		async Task<T> To<T>(HttpResponseMessage response){
			T data;

			Type T_type = typeof(T);

			System.Reflection.TypeInfo T_typeInfo = T_type.GetTypeInfo();


			if (T_type == typeof (HttpResponseMessage)) {
				// The cast goes through object because the compiler can't convert
				// HttpResponseMessage to an open T directly.
				data =  (T)(object) response;
			} else if (T_typeInfo.IsGenericType
				&& T_type.GetGenericTypeDefinition() == typeof(Cachable<>)) {
				// special case: Cachable
				DateTime? serverModifiedDate = response.GetModifiedDate();

				// For Cachable<Foo> this is Foo. MakeGenericType then rebuilds the same closed
				// Cachable type as T so Activator can construct it.
				Type innerDataType = T_typeInfo.GenericTypeArguments[0];

				string cachableJson;
				Type cachableType = typeof(Cachable<>);
				Type[] typeArgs = { innerDataType }; 
				Type constructed = cachableType.MakeGenericType(typeArgs);

				// NotModified
				if ((int)response.StatusCode == 304) {
					// A 304 has no body to parse. The Cachable gets the server's modified date
					// (DateTime.MinValue when GetModifiedDate finds none), null data and false.
					// Activator picks the constructor that fits these three values.
					data = (T) Activator.CreateInstance(constructed, 
						args: new object[3] {
							serverModifiedDate ?? DateTime.MinValue, 
							null /* no data */, 
							false /* not newData */ 
						});
				} else {
					cachableJson = await response.Content.ReadAsStringAsync();

					// Starts as an empty string, but both branches below overwrite it.
					object payload = "";
					// figure out if the payload is json and not something else. if it is json, just let the parser handle it
					// this allows us to use variables in c# interfaces and have it automatically be instantiated
					// and set values correctly.
					if ((cachableJson.Trim().StartsWith("{") && cachableJson.Trim().EndsWith("}")) ||
						(cachableJson.Trim().StartsWith("[") && cachableJson.Trim().EndsWith("]")) ){
						// Trimmed text framed by braces or brackets is parsed: " [1,2] " trims to
						// "[1,2]" and is parsed as the inner type. Text such as hello, or an empty
						// body, goes to the else branch.
						payload = _parser.ParseData(cachableJson, innerDataType);
					} else {
						// The raw text is stored unparsed as the Cachable's data.
						payload = cachableJson;
					}

					data = (T) Activator.CreateInstance(constructed, 
						args: new object[3] {
							serverModifiedDate ?? DateTime.MinValue,
							payload,
							true /* newData */ 
						});
				}
			} else {
				// Every other T is parsed from the body regardless of status, so a 410 or 307 body
				// that reaches here is parsed too.
				string dataAsJson = await response.Content.ReadAsStringAsync();
				data = _parser.ParseData<T>(dataAsJson);
			}


			return data;
		}
		#endregion

		/// <summary>
		/// Untyped DELETE with retry. Only a 2xx status is returned; a 404 throws HttpNotFound, a
		/// 500 or a cancelled send gets one delayed retry, and any other status throws
		/// HttpFailureResponse. The first attempt uses relativePath as given, since DeleteData has
		/// already formatted it.
		/// </summary>
		async Task<HttpResponseMessage> DeleteWithRetry(string relativePath, string jsonPayload, IDictionary<string, string> headers = null, bool isRetry = false){

			HttpResponseMessage response = null;

			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}

			try
			{
				response = await ActualDeleteData(relativePath, jsonPayload, headers);

				if (response.IsSuccessStatusCode)
				{
					return response;
				}
				else if (response.StatusCode == System.Net.HttpStatusCode.NotFound){
					throw new HttpNotFound(response.ReasonPhrase + response.RequestMessage.RequestUri);
				}
				else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError ){
					// call recursively
					if (isRetry == true) {
						throw new HttpRequestRetryExceeded (response);
					} else {
						return await DeleteWithRetry (confirmUrlFormat(relativePath), jsonPayload, headers, isRetry: true);
					}
				} else {
					// Here the body is read without a guard, so a failure while reading it
					// propagates instead of HttpFailureResponse.
					string reason = await response.Content.ReadAsStringAsync ();
					throw new HttpFailureResponse (response, reason, this._parser);
				}
			}
			catch (TaskCanceledException te)
			{
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await DeleteWithRetry (confirmUrlFormat(relativePath), jsonPayload, headers, isRetry: true);
				}
			}
		}
		/// <summary>
		/// Typed DELETE following RequestWithRetry&lt;T&gt;'s rules: a success, 304, 410 or 307
		/// goes to To&lt;T&gt;. A 500, a cancelled send or an HttpRequestException from the send is
		/// retried once. Other statuses are thrown with isRetry set, so they are not retried.
		/// </summary>
		public async Task<T> DeleteWithRetry<T>(string relativePath, string jsonPayload, IDictionary<string, string> headers = null, bool isRetry = false)
		{
			HttpResponseMessage response = null;

			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}

			DateTime Createtime = DateTime.Now;
			try
			{
				response = await ActualDeleteData(relativePath, jsonPayload, headers);

				using (response)
				{
					if (response.IsSuccessStatusCode || (int)response.StatusCode == 304 || (int)response.StatusCode == 410 || (int)response.StatusCode == 307)
					{
						return await To<T>(response);
					}
					else if ((int)response.StatusCode == 404)
					{
						isRetry = true;
						throw new HttpNotFound(response.ReasonPhrase + response.RequestMessage.RequestUri);
					}
					else if ((int)response.StatusCode == 500){
						// call recursively
						if (isRetry == true) {
							isRetry = true;
							throw new HttpRequestRetryExceeded (response);
						} else {
							return await DeleteWithRetry<T> (relativePath, jsonPayload, headers, true);
						}
					}
					else {
						isRetry = true;
						throw new HttpRequestException(response.ReasonPhrase + response.RequestMessage.RequestUri);
					}
				}
			}
			catch (TaskCanceledException te)
			{
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await DeleteWithRetry<T> (relativePath, jsonPayload, headers, true);
				}
			}
			catch (HttpRequestException hre) {
				if (isRetry) { 
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = hre as Exception;
					throw ExceptionDispatchInfo.Capture(ex).SourceException;
				} else {
					// call recursively
					return await DeleteWithRetry<T> (relativePath, jsonPayload, headers, true);

				}
			}
		}

		/// <summary>
		/// Typed PUT. Unlike the other wrappers, it builds its 404 and other failure messages from
		/// GetErrorMessageAsync, called with maxContentLength 1000, instead of the reason phrase
		/// and URI.
		/// </summary>
		public async Task<T> PutWithRetry<T>(string relativePath, string jsonPayload, IDictionary<string, string> headers = null, bool isRetry = false)
		{
			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}
			HttpResponseMessage response = null;


			var timeStart = DateTime.Now;

			try {
				response = await ActualPutData (confirmUrlFormat(relativePath), jsonPayload, headers);

				if (response.IsSuccessStatusCode || (int)response.StatusCode == 304 || (int)response.StatusCode == 410 || (int)response.StatusCode == 307) {
					return await To<T> (response);
				} else {
					// The message is read before the status is checked, so it is fetched for every
					// failure, including a 500, which doesn't use it.
					string reason = await response.GetErrorMessageAsync (maxContentLength: 1000);

					if (response.StatusCode == System.Net.HttpStatusCode.NotFound) {
						isRetry = true;
						throw new HttpNotFound (reason);
					}
					else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError) {
						if (isRetry) {
							isRetry = true;
							throw new HttpRequestRetryExceeded (response);
						}

						return await PutWithRetry<T> (
							relativePath: relativePath,
							jsonPayload: jsonPayload,
							headers: headers,
							isRetry: true);
					}

					// Reached for any failure other than 404 and 500; isRetry is set so the catch
					// below rethrows.
					isRetry = true;
					throw new HttpRequestException (reason);
				}
			} catch (TaskCanceledException te) {
				if (isRetry) {
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture (ex).SourceException;
				} else {
					// call recursively
					return await PutWithRetry<T> (
						relativePath: relativePath,
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
				}
			} catch (HttpRequestException te) {
				if (isRetry) {
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture (ex).SourceException;
				} else {
					// call recursively
					return await PutWithRetry<T> (
						relativePath: relativePath,
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
				}
			}
		}

		/// <summary>
		/// Untyped PUT with retry. Only a 2xx status is returned, and only a 500 or a cancelled
		/// send is retried. The first attempt sends relativePath as given, which PutData has
		/// already formatted.
		/// </summary>
		async Task<HttpResponseMessage> PutWithRetry(string relativePath, string jsonPayload, IDictionary<string, string> headers = null, bool isRetry = false)
		{
			if (isRetry) {
				await Task.Delay (RetryDelayTime);
			}
			HttpResponseMessage response = null;

			try {
				response = await ActualPutData (relativePath, jsonPayload, headers);

				if (response.IsSuccessStatusCode) {
					return response;
				} 
				else if ((int)response.StatusCode == 404) {
					throw new HttpNotFound (response.ReasonPhrase + response.RequestMessage.RequestUri);
				} 
				else if ((int)response.StatusCode == 500) {
					if (isRetry) {
						throw new HttpRequestRetryExceeded (response);
					}

					return await PutWithRetry (
						relativePath: confirmUrlFormat(relativePath),
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
						
				} 
				else {
					string reason = null;

					// check for null content
					if (response.Content != null) {
						try {
							reason = await response.Content.ReadAsStringAsync ();
						} catch {
							// do nothing - leave reason as is if can't be read correctly.
						}
					} 
						
					throw new HttpFailureResponse (response, reason, this._parser);
				}
			}
			catch (TaskCanceledException te) {
				if (isRetry) {
					// this method is already doing retry, so look for a retry exceeded
					Exception ex = te as Exception;
					throw ExceptionDispatchInfo.Capture (ex).SourceException;
				} else {
					// call recursively
					return await PutWithRetry (
						relativePath: confirmUrlFormat(relativePath),
						jsonPayload: jsonPayload, 
						headers: headers, 
						isRetry: true);
				}
			}
		}
		/// <summary>
		/// PUT sender with the same header order and 407 handling as ActualRequest.
		/// </summary>
		private async Task<HttpResponseMessage> ActualPutData(string relativePath, string jsonPayload, IDictionary<string, string> headers)
		{
			// There is no null check here. StringContent throws ArgumentNullException for a null
			// string, so every PUT path needs a non-null payload.
			StringContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

			Uri requestUri = _endpoint.GetAbsoluteUri(relativePath);

			HttpRequestMessage request = new HttpRequestMessage()
			{
				RequestUri = requestUri,
				Method = HttpMethod.Put,
				Content = content
			};

			if (await _authenticationContext.IsSignedIn())
			{
				var header = await _authenticationContext.GetAuthorizationHeader();

				request.Headers.Add(header.Name, header.Value);
			}
			if (_authenticationContext.HasPoxyAuthentiation)
			{
				var proxyHeader = await _authenticationContext.GetProxyAuthorizationHeader();
				request.Headers.Add(proxyHeader.Name, proxyHeader.Value);
			}


			if (_environment != null)
			{

				// add unique identifer here.
				HttpHeader userAgentHeader = _environment.UserAgent;
				request.Headers.Add(userAgentHeader.Name, _environment.UserAgent.Value);
				string uniqueId = _environment.UniqueId;
				request.Headers.Add("X-UniqueId", uniqueId);
			}

			if (headers != null)
			{
				foreach (var item in headers)
				{
					request.Headers.Add(item.Key, item.Value);
				}
			}

			using (request)
			{
				var response = await _httpClient.SendAsync(request);

				if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
				{
					_authenticationContext.RequestProxyAuthentication();
				}
				return response;
			}
		}
	} //EndClass
} //EndNamespace
