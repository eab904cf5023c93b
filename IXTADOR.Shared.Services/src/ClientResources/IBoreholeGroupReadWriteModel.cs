/*
 * Extends the read model with a save that returns a BoreholeGroups object, so a single reference
 * can be used for both reading and writing.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;


namespace IXTADOR.Shared.Services.ClientResources
{
    /// <summary>
    /// Interface to handle borehole groups
    /// </summary>
    public interface IBoreholeGroupReadWriteModel : IBoreholeGroupReadModel
    {
        Task<BoreholeGroups> SaveBoreholeGroup(BoreholeGroups boreholeGroup);
    }
}
