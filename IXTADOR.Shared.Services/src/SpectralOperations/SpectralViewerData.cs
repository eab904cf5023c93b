/*
 * Lists the multi SOM class groups available for a box by passing the box id straight to the read
 * model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class SpectralViewerData : IMultiSomClassGroupRetriever
    {
        private IBoxSomInfoReadModel _boxSomInfoReadModel;

        public SpectralViewerData(IBoxSomInfoReadModel boxSomInfoReadModel)
        {
            _boxSomInfoReadModel = boxSomInfoReadModel;
        }

        /// <summary>
        /// Returns the read model's task directly, without awaiting it here.
        /// </summary>
        public Task<IEnumerable<MultiSomClassGroup>> ClassGroupsForBox(string boxId)
        {
            return _boxSomInfoReadModel.GetBoxSomInfoForBox(boxId);
        }
    }
}
