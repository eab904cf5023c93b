/*
 * Declares reads of the box-level and core-level mask product hierarchies for a box, each wrapped
 * in Cachable, with an optional modified date that defaults to null.
 */
using System;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public interface IImageMaskProductHierarchyReadModel
    {
        Task<Cachable<BoxMaskProductHierarchy>> GetBoxMaskProductHierarchy(string boxId, DateTime? modifiedDate = null);
        Task<Cachable<CoreMaskProductHierarchy>> GetCoreMaskProductHierarchy(string boxId, DateTime? modifiedDate = null);
    }
}
