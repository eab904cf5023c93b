/*
 * Configure sets up a box and a class group asynchronously and returns a nullable result.
 * ClassNumberMatrix returns a jagged grid of class numbers, and Width and Height are nullable.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public interface IClassNumberRetriever
    {
        Task<bool?> Configure(string boxId, MultiSomClassGroup classGroup);

        int[][] ClassNumberMatrix();

        bool? IsConfigured { get; }

        int? Width { get; }
        int? Height { get; }
    }
}
