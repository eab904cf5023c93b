using System;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public interface IFileRetriever
    {
        /// <summary>
        /// Note: dateModified is the date when the url was modified
        /// </summary>
        Task<IFile> GetFile(string url, DateTime? dateModified = null);

        /// <summary>
        /// Unlike GetFile, this takes no modified date.
        /// </summary>
        Task<IFile> GetLatestFile(string url);
    }
}
