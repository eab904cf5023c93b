using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    /// <summary>
    /// Contract for dealing with a file.
    /// </summary>
    public interface IFile
    {
        /// <summary>
        /// When the file was last modified.
        /// </summary>
        DateTime? DateModified { get; }

        /// <summary>
        /// Reads the file as a <c>Stream</c>.
        /// </summary>
        Task<Stream> ReadAsStream(CancellationToken cancellationToken);

        /// <summary>
        /// Reads the file as a string.
        /// </summary>
        Task<string> ReadAsString(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the path of the file.
        /// </summary>
        Task<string> Path(CancellationToken cancellationToken = default);
    }
}
