/*
 * Clears the post-update launch counter when the dialog closes, unless an update was applied in
 * this session.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
	public class ClearFirstLaunchAfterUpdateFlagMessage : Message
	{
		public const string Type = "ClearFirstLaunchAfterUpdateFlagmessage";

		public ClearFirstLaunchAfterUpdateFlagMessage() : base(Type)
		{
		}
	}
}
