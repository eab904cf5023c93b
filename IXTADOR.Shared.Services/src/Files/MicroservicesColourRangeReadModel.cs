/*
 * Looks up colour ranges for a borehole from the metadata service. GetRange fetches every range
 * for the item, then loads the image product hierarchy to find the first subsection whose product
 * id matches. It returns the first range tied to that product and to the requested sensor or to
 * both sensors. GetRanges returns the whole list and passes the modified date on to the request
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Files
{
    public class MicroservicesColourRangeReadModel : IColourRangeReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        private readonly IImageProductHierarchyReadModel _imageProductReadModel;

        public MicroservicesColourRangeReadModel(IMicroServiceRequestInterface requestInterface, IImageProductHierarchyReadModel imageProductReadModel)
        {
            _requestInterface = requestInterface;

            _imageProductReadModel = imageProductReadModel;
        }

        public async Task<ColourRange> GetRange(string itemId, Sensor sensor, string productId)
        {
            var url = "boreholemetadata/v1/colourrange/" + itemId;
            var ranges = await _requestInterface.Request<List<ColourRange>>(url);
            var imageProducts = await _imageProductReadModel.GetProductHierarchyForBorehole(itemId, null);

            //get the product
            var product = imageProducts.Data.Sensors.SelectMany(x => x.Sections).SelectMany(x => x.SubSections)
                .FirstOrDefault(x => x.ProductId == productId);

            // If no subsection matches, product is null and null is compared, so only ranges whose
            // heat map product id is null can match; if none do, null is returned.
            return ranges.FirstOrDefault(
                    obj => obj.HeatMapProductId == product?.ProductId && (obj.Sensor == Sensor.Both || obj.Sensor == sensor));
        }

        public async Task<Cachable<IEnumerable<ColourRange>>> GetRanges(string boreholeId, DateTime? modifiedDate)
        {
            var url = "boreholemetadata/v1/colourrange/" + boreholeId;

            return await _requestInterface.Request<IEnumerable<ColourRange>>(url, modifiedDate);
        }
    }
}
