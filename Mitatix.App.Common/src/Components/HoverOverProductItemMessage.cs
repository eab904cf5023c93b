/*
 * Message carrying a product id and the hovered item, which PointerState.Reduce stores under that
 * id; Item is untyped.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
    public class HoverOverProductItemMessage : Message, IComponentMessage
    {
        public const string Type = "HoverOverProductItemMessage";

        public HoverOverProductItemMessage(string productId, object item) : base(Type)
        {
            ProductId = productId;
            Item = item;
        }

        public string ProductId { get; private set; }
        public object Item { get; private set; }
    }
}
