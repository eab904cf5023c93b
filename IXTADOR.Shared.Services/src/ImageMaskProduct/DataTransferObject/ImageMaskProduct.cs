/*
 * A mask product's source path and display name; MetaData is left out of JSON and filled in after
 * loading.
 */
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class ImageMaskProduct
    {
        public string Source { get; set; }
        public string DisplayName { get; set; }
        [JsonIgnore]
        public ImageMaskProductMetaData MetaData { get; set; }
    }
}
