/*
 * Creates, updates, lists and deletes shared views; create and update take request DTOs and return
 * a string, while delete works by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;


namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IShareManager
    {
        Task<string> CreateShare(CreateShareRequestDto createShareDto);

        Task<string> UpdateShare(UpdateShareRequestDto updateShareDto);

        Task<IEnumerable<SharedViewDto>> GetShares();

        Task Delete(string id);
    }
}
