/*
 * Exception marking a not-found HTTP result, carrying only a message.
 */
using System.Net.Http;

namespace IXTADOR.Shared.Services
{
	public class HttpNotFound : HttpRequestException
	{
		public HttpNotFound(string message) : base(message)
		{
		}
	}
}
