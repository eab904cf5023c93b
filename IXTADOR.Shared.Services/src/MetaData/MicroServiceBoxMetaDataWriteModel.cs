/*
 * Resets a box's dimensions by sending the given payload as a POST request to a filemanagement
 * endpoint, through the injected request interface.
 */
using System;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    public class MicroServiceBoxMetaDataWriteModel : IBoxMetaDataWriteModel
    {
        public MicroServiceBoxMetaDataWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task ResetBoxDimensions(string projectId, string boreholeId, string boxId, ResetBoxDimensionsPayload payload)
        {
			// The three ids are placed into the path as given, in the order project, borehole,
			// box.
			string resource = $"filemanagement/v1/boxdimension/projectId/{projectId}/boreholeId/{boreholeId}/boxId/{boxId}/reset/";
			// The response is typed as object and discarded, so this task completes once the POST
			// completes.
			await _requestInterface
				.Post<object, ResetBoxDimensionsPayload>(resource, payload);
        }

		private readonly IMicroServiceRequestInterface _requestInterface;
    }
}
