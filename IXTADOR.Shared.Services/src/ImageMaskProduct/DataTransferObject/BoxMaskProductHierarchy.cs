/*
 * JSON shape of a box's box-mask listing, where each sensor has a name and one background and one
 * foreground mask product.
 */
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class BoxMaskProductHierarchy
    {
        public BoxMaskSensor[] Sensors { get; set; }
    }

    public class BoxMaskSensor
    {
        public string Name { get; set; }
        public ImageMaskProduct Background { get; set; }
        public ImageMaskProduct Foreground { get; set; }
    }

}
