/*
 * Declares resetting a box's dimensions, addressed by project, borehole and box ids.
 */
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    public interface IBoxMetaDataWriteModel
    {
        Task ResetBoxDimensions(string projectId, string boreholeId, string boxId, ResetBoxDimensionsPayload payload);
    }
}
