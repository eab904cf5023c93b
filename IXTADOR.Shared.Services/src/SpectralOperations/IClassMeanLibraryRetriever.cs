/*
 * Configure is asynchronous and takes a box id and a class group. The lookups by percentage
 * position or by class number are synchronous and take neither, so they rely on what Configure
 * set, which IsConfigured and ClassGroup expose. IsConfigured is nullable.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public interface IClassMeanLibraryRetriever
    {
        Task Configure(string boxId, MultiSomClassGroup classGroup);

        ClassMeanLibrary LibraryForPoint(double percentageX, double percentageY);

        ClassMeanLibrary LibraryForClass(int classNumber);

        bool? IsConfigured { get; }
        MultiSomClassGroup ClassGroup { get; }
    }
}
