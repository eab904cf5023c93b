/*
 * JSON shape of a box's core-mask listing; unlike the box mask, each sensor holds an array of
 * background products and a single foreground.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class CoreMaskProductHierarchy
    {
        public List<CoreMaskSensor > Sensors { get; set; }
    }

    public class CoreMaskSensor
    {
        public string Name { get; set; }
        public ImageMaskProduct[] Background { get; set; }
        public ImageMaskProduct Foreground { get; set; }
    }
}
