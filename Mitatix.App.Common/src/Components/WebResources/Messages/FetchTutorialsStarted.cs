/*
 * Sent before tutorials are requested; the reducer then sets loading and clears the error.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchTutorialsStarted : Message
	{
		public const string Type = "FetchTutorialsStarted";

		public FetchTutorialsStarted() : base(Type)
		{
		}
	}
}
