/*
 * Generic helper for calls to a microservice by relative path. Variants read, post, save, put and
 * delete, and either deserialize the reply into a type or return the raw HttpResponseMessage.
 * Optional header dictionaries can be passed to the raw forms.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services
{
	public interface IMicroServiceRequestInterface
	{
		Task<T> Request<T>(string relativePath);
		Task<HttpResponseMessage> Request(string relativePath, IDictionary<string, string> headers = null );
		/// <summary>
		/// Overloads with a DateTime? take the caller's last known modified date and return
		/// Cachable&lt;T&gt;; PutCachable and one DeleteData overload follow the same pattern.
		/// </summary>
		Task<Cachable<T>> Request<T>(string relativePath, DateTime? modifiedDate);
		Task<Tout> Post<Tout, Tin>(string relativePath, Tin payload);
		Task<T> Post<T>(string relativePath, T payload);
		/// <summary>
		/// Unlike the other generic calls, this returns a List&lt;T&gt; for a single T payload;
		/// camelCase defaults to false.
		/// </summary>
		Task<List<T>> SaveData<T>(string relativePath, T payload, bool camelCase = false);
		Task<HttpResponseMessage> SaveData(string relativePath, string jsonPayload, IDictionary<string,string> headers = null);
		/// <summary>
		/// retry defaults to true on every PutData and DeleteData overload that has it.
		/// </summary>
		Task<HttpResponseMessage> PutData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true);
		Task<T2> Put<T2, T>(string relativePath, T payload);
		Task<HttpResponseMessage> PutData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true);
		Task<Cachable<T>> PutCachable<T>(string relativePath, T payload, DateTime? modifiedDate);
		Task<HttpResponseMessage> DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true);
		/// <summary>
		/// payload defaults to null, so it may be left out when only the path matters.
		/// </summary>
		Task<HttpResponseMessage> DeleteData(string relativePath, string payload = null, IDictionary<string, string> headers = null, bool retry = true);
		Task<Cachable<T>> DeleteData<T>(string relativePath, T payload, DateTime? modifiedDate);
	}
}
