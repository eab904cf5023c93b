/*
 * A thin client for the share endpoints that sends every call through the injected request
 * interface. Each method builds a path under clientresources/v1/shares and awaits one request.
 * Create and update both read the result as a CreateShareResponseDto and return only its ShareUrl.
 * Update and delete add the share id to the path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.General;

namespace IXTADOR.Shared.Services.ClientResources
{
    
    public class DefaultShareManager : IShareManager
    {
        private readonly IMicroServiceRequestInterface _requestInterface;
        public DefaultShareManager(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IEnumerable<SharedViewDto>> GetShares()
        {
            const string endpoint = "clientresources/v1/shares";
            return await _requestInterface.Request<IList<SharedViewDto>>(endpoint);
        }

        public async Task<string> CreateShare(CreateShareRequestDto createShareDto)
        {
            const string endpoint = "clientresources/v1/shares";
            // Any other member of the response is dropped; only the URL is returned.
            return (await _requestInterface
                .Post<CreateShareResponseDto, CreateShareRequestDto>(endpoint, createShareDto)).ShareUrl;
        }

        public async Task<string> UpdateShare(UpdateShareRequestDto updateShareDto)
        {
            // A null _id leaves the path ending in "shares/", because concatenating null adds
            // nothing.
            string endpoint = "clientresources/v1/shares/" + updateShareDto._id;
            return (await _requestInterface
                .Put<CreateShareResponseDto, UpdateShareRequestDto>(endpoint, updateShareDto)).ShareUrl;
        }

        public async Task Delete(string id)
        {
            // Like the update path, a null id yields the bare "shares/" path.
            string endpoint = "clientresources/v1/shares/" + id;
            await _requestInterface.DeleteData(endpoint, null, null, true);
        }
    }
}
