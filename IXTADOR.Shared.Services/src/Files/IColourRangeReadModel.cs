/*
 * Reads colour ranges: a single range by item, Sensor and product, or all ranges of a borehole
 * wrapped in Cachable with an optional modified date.
 */
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public interface IColourRangeReadModel
    {
        Task<ColourRange> GetRange(string itemId, Sensor sensod, string productId);

        Task<Cachable<IEnumerable<ColourRange>>> GetRanges(string boreholeId, System.DateTime? modifiedDate);
    }
}
