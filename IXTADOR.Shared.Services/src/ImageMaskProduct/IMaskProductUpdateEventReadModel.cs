/*
 * Declares an asynchronous lookup of mask update events for a given aggregate id.
 */
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public interface IMaskProductUpdateEventReadModel
    {
        Task<IEnumerable<MaskUpdateEvent>> GetMaskUpdateEvents(string aggregateId);
    } 
}
