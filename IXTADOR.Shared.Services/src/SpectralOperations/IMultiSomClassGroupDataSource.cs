using System.IO;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// Load must complete before the header and stream properties are read. HasData reports whether
    /// the load produced data.
    /// </summary>
    public interface IMultiSomClassGroupDataSource
    {
        bool HasData { get; }

        ENVIHeaderInformation SomHeader { get; }

        Stream SomData { get; }

        ENVIHeaderInformation LibraryHeader { get; }

        Stream LibraryData { get; }

        /// <summary>
        /// Loads the data from the file system and configures the internals of the Source
        /// </summary>
        /// <returns>If the load completed successfully</returns>
        Task<bool?> Load(string boxId, MultiSomClassGroup classGroup);
    }
}
