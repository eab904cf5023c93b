/*
 * Declares reads of the image product hierarchy for one borehole, wrapped in Cachable with a
 * modified date that must be passed, and for a whole project from a request.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using System;
using System.Threading.Tasks;
namespace IXTADOR.Shared.Services.ImageProduct
{
    public interface IImageProductHierarchyReadModel
    {
        Task<Cachable<ImageProductHierarchy>> GetProductHierarchyForBorehole(string boreholeId, DateTime? modifiedDate);
        Task<ProjectImageProductHierarchy> GetProductHierarchyForProject(ProjectImageProductHierarchyRequest request);
    }
}
