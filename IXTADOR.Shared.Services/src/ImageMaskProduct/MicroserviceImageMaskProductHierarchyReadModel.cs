/*
 * Loads a box's box-mask or core-mask hierarchy from the file-management service, then attaches
 * parsed metadata to every mask product in it, because that property is ignored by JSON. Each
 * public method builds a box-specific URL and requests a Cachable result. It then stamps every
 * product with the response's modified date through the matching SetMetaData overload, and returns
 * the same response object, now filled in.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public class MicroserviceImageMaskProductHierarchyReadModel : IImageMaskProductHierarchyReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceImageMaskProductHierarchyReadModel(IMicroServiceRequestInterface requestInterface)
        {
            this._requestInterface = requestInterface;
        }
        public async Task<Cachable<BoxMaskProductHierarchy>> GetBoxMaskProductHierarchy(string boxId, DateTime? modifiedDate = null)
        {
            var url = $"filemanagement/v1/imageproduct/box/{boxId}/boxmask";
            var response = await _requestInterface.Request<BoxMaskProductHierarchy>(url, modifiedDate);
            SetMetaData(response.Data, response.ModifiedDate);
            return response;
        }

        public async Task<Cachable<CoreMaskProductHierarchy>> GetCoreMaskProductHierarchy(string boxId, DateTime? modifiedDate = null)
        {
            var url = $"filemanagement/v1/imageproduct/box/{boxId}/coremask";
            var response = await _requestInterface.Request<CoreMaskProductHierarchy>(url, modifiedDate);
            SetMetaData(response.Data, response.ModifiedDate);
            return response;
        }

        /// <summary>
        /// Null data is skipped, but Sensors and each sensor's Background and Foreground must be
        /// non-null or the loop throws.
        /// </summary>
        private void SetMetaData(BoxMaskProductHierarchy data, DateTime? dateModified)
        {
            if (data == null)
                return;
            foreach (var boxMaskSensor in data.Sensors)
            {
                boxMaskSensor.Background.MetaData = new ImageMaskProductMetaData(boxMaskSensor.Background.Source, dateModified);
                boxMaskSensor.Foreground.MetaData = new ImageMaskProductMetaData(boxMaskSensor.Foreground.Source, dateModified);
            }
        }

        private void SetMetaData(CoreMaskProductHierarchy data, DateTime? dateModified)
        {
            if (data == null)
                return;
            foreach (var coreMaskSensor in data.Sensors)
            {
                // Every background in the array gets its own metadata, all sharing the one
                // response date.
                foreach (var im in coreMaskSensor.Background)
                {
                    im.MetaData = new ImageMaskProductMetaData(im.Source, dateModified);
                }
                coreMaskSensor.Foreground.MetaData = new ImageMaskProductMetaData(coreMaskSensor.Foreground.Source, dateModified);
            }
        }
    }
}
