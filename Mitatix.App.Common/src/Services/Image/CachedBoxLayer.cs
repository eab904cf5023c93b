/*
 * Immutable record pairing a configured layer with box and product ids and a display quality;
 * WithQuality returns a copy with another quality and leaves the original untouched.
 */
namespace Mitatix.App.Common.Services.Image
{
    public class CachedBoxLayer
    {
        public CachedBoxLayer(ConfiguredLayer configuredLayer, string boxId, string productId)
        {
            ForConfiguredLayer = configuredLayer;
            BoxId = boxId;
            ProductId = productId;
        }

        public ConfiguredLayer ForConfiguredLayer { get; }
        public string BoxId { get; }
        public string ProductId { get; }
        public DisplayQuality Quality { get; private set; }

        public CachedBoxLayer WithQuality(DisplayQuality displayQuality)
        {
            // Quality has a private setter, so this initializer is the only way to set it; a
            // directly constructed instance keeps the enum's default value.
            return new CachedBoxLayer(ForConfiguredLayer, BoxId, ProductId)
            {
                Quality = displayQuality
            };
        }
    }
}
