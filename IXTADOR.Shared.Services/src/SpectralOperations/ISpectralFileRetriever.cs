/*
 * Declares four asynchronous fetches, each keyed by a box id and a class group, which return the
 * SOM header, SOM data, library header and library data files as IFile results.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public interface ISpectralFileRetriever
    {
        Task<IFile> SomHeader(string boxId, MultiSomClassGroup group);

        Task<IFile> SomData(string boxId, MultiSomClassGroup group);

        Task<IFile> LibraryHeader(string boxId, MultiSomClassGroup group);

        Task<IFile> LibraryData(string boxId, MultiSomClassGroup group);
    }
}
