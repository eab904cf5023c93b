/*
 * Manual apply request from the dialog; the middleware checks availability and busy state but
 * ignores any pause time.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
	public class StartApplyAppUpdateAction : Message
	{
		public const string Type = "StartApplyAppUpdateAction";

		public StartApplyAppUpdateAction() : base(Type)
		{
		}
	}
}
