/*
 * Resolves an IFileKey, which is a group id plus a file id and a date, to an IFile.
 */
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public interface IFileGroupFileRetriever
    {
        Task<IFile> GetFile(IFileKey fileKey);
    }
}
