/*
 * Marks an object that carries a settable MetaDataTransferContext.
 */
namespace IXTADOR.Shared.Services.DataTransferObjects
{
    public interface IMetaDataTransferContext
    {
        MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
