/*
 * Declares an asynchronous download that turns a File description into an IFile.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IGlobalLibraryFileDownloader
    {
        Task<IFile> Download(File file);
    }
    
}
