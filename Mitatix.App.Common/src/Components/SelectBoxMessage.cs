/*
 * Message carrying a box id; NavigationState.Reduce makes it the selected box and keeps the
 * editing mode.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
	public class SelectBoxMessage : Message
	{
		public const string Type = "SelectBoxMessage";
		public SelectBoxMessage(string boxId) : base(Type)
		{
			BoxId = boxId;
		}

		public string BoxId { get; }
	}
}
