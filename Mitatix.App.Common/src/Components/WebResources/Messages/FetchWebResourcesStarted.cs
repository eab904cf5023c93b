/*
 * Sent before web resources are requested; the reducer then sets loading and clears the error.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchWebResourcesStarted : Message
	{
		public const string Type = "FetchWebResourcesStarted";

		public FetchWebResourcesStarted() : base(Type)
		{
		}
	}
}
