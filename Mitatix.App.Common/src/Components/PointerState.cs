/*
 * Remembers, for each product id, the item the pointer last hovered over, and stamps ChangedDate
 * whenever that map changes. Reduce mutates and returns the same instance, so ChangedDate is the
 * signal that something changed. Selecting a project or a borehole empties the map.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
	public class PointerState
	{
		public DateTime ChangedDate { get; set; } = DateTime.MinValue;

		private Dictionary<string, object> _productPointerInfos = new Dictionary<string, object>();

		/// <summary>
		/// Null both for an unknown id and for an id stored with a null item.
		/// </summary>
		public object GetItemForProduct(string uniqueId)
		{
			if (!_productPointerInfos.ContainsKey(uniqueId))
				return null;

			return _productPointerInfos[uniqueId];
		}

		public static PointerState Reduce(PointerState state, Message message)
		{
			switch (message.MessageType)
			{
				case "SelectBoreholeMessage":
				case "SelectProject":
					state._productPointerInfos.Clear();
					state.ChangedDate = DateTime.Now;
					return state;
				case HoverOverProductItemMessage.Type:
				{
					var hoverProductItemMessage = message.To<HoverOverProductItemMessage>();
					// The object == here compares references, so an equal but distinct item counts
					// as a change. Hovering the same item again leaves ChangedDate alone.
					if (state._productPointerInfos.ContainsKey(hoverProductItemMessage.ProductId) &&
					    state._productPointerInfos[hoverProductItemMessage.ProductId] ==
					    hoverProductItemMessage.Item)
						return state;
					state._productPointerInfos[hoverProductItemMessage.ProductId] = hoverProductItemMessage.Item;
					state.ChangedDate = DateTime.Now;
					return state;
				}
				default:
					return state;
			}
		}
	}
}
