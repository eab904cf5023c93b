/*
 * Requests an update check, gated by the middleware; each request also decrements the post-update
 * launch counter.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
	public class StartFetchAppUpdateStatusAction : Message
	{
		public const string Type = "StartFetchAppUpdateStatusAction";

		public StartFetchAppUpdateStatusAction() : base(Type)
		{
		}
	}
}
