/*
 * Sends a project's classification product requests to a microservice through the injected request
 * interface. Status queries go through Request to a classification URL. The two generation starts
 * send an empty body through SaveData to lock URLs. The class keeps no state besides the
 * interface, so the methods need no set call order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Locks;

namespace IXTADOR.Shared.Services.Classification
{
    /// <summary>
    /// Micro Service Classification Product Model
    /// </summary>
    public class MicroServiceClassificationProductModel : IClassificationProductModel
    {
        /// <summary>
        /// Set only by the constructor and never null-checked here, so a null argument fails on the
        /// first call.
        /// </summary>
        private IMicroServiceRequestInterface _requestInterface;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestInterface"></param>
        public MicroServiceClassificationProductModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }


        /// <summary>
        /// Get Classification Product Status
        /// </summary>
        public async Task<List<ClassificationProductStatus>> GetProjectSpectralClassificationProductStatus(
            string projectId, bool? includeChanges = null)
        {
            var url = ClassificationUrlResolver.GetMineralClassificationProjectProductStatusUrl(projectId);
            // A null includeChanges counts the same as false, so only an explicit true adds the
            // query flag.
            if (includeChanges != null && includeChanges.Value)
            {
                url += "?createChanges=true";
            }
            // This one-argument Request overload yields the plain list, not a Cachable wrapper.
            return await _requestInterface.Request<List<ClassificationProductStatus>>(url);
        }

        /// <summary>
        /// Start Project Spectral Classification Product Generation
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public async Task<List<string>> StartProjectSpectralClassificationProductGeneration(string projectId)
        {
            var url = LockUrlResolver.StartProjectSpectralClassificationProductGeneration(projectId);
            // The empty string is the request body, and the project ID is carried only in the URL.
            return await _requestInterface.SaveData<string>(url, "", false);
        }

        /// <summary>
        /// Start Project Mineral Product Generation
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public async Task<List<string>> StartProjectMineralProductGeneration(string projectId)
        {
            // Same call as the spectral start; only the resolved lock URL differs.
            var url = LockUrlResolver.StartProjectMineralProductGeneration(projectId);
            return await _requestInterface.SaveData<string>(url, "", false);
        }


    }
}
