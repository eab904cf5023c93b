/*
 * Message with no payload; NavigationState.Reduce clears the selected box on it.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
	public class UnselectBoxMessage : Message
	{
		public const string Type = "UnselectBoxMessage";
		public UnselectBoxMessage() : base(Type)
		{ }
	}
}
