/*
 * Identifies one mask product by box, sensor and product ID, either parsed from a source path or
 * given directly, and rebuilds the file-management URL for it.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class ImageMaskProductMetaData
    {
        private Exception exception;

        public string BoxId { get; }
        public Sensor Sensor { get; }
        public int ProductId { get; }

        public DateTime? DateModified { get; }

        /// <summary>
        /// The pattern is unanchored, so any prefix is allowed:
        /// "v1/imageproduct/box/A1/sensor/2/product/5" gives BoxId "A1", sensor 2 and product 5.
        /// With no match every group is empty, so BoxId is empty and Sensor and ProductId keep
        /// their defaults.
        /// </summary>
        [JsonConstructor]
        public ImageMaskProductMetaData(string source, DateTime? dateModified)
        {
            try
            {
                var match = Regex.Match(source, @"imageproduct/box/([A-Za-z0-9]+)/sensor/([0-9]+)/product/([0-9]+)");
                BoxId = match.Groups[1].Value;
                if (Enum.TryParse(match.Groups[2].Value, out Sensor sensor)) { this.Sensor = sensor; };
                if (int.TryParse(match.Groups[3].Value, out int productId)) { ProductId = productId; };

                DateModified = dateModified;
            }
            catch (Exception ex)
            {
                // If Regex.Match throws, for example on a null source, the exception is kept here
                // and every property, DateModified included, stays at its default.
                exception = ex;
            }
        }

        public ImageMaskProductMetaData(string boxId, Sensor sensor, int productId, DateTime? dateModified = null)
        {
            this.BoxId = boxId;
            this.Sensor = sensor;
            this.ProductId = productId;
            this.DateModified = dateModified;
        }

        public string Url => NormalUrl(BoxId, Sensor, ProductId);
        private static string NormalUrl(string boxId, Sensor sensor, int productId)
            => $"filemanagement/v1/imageproduct/box/{boxId}/sensor/{(int)sensor}/product/{productId}";

        public static string Folder(string boxId)
            => $"filemanagement/v1/imageproduct/box/{boxId}";

    }
}
