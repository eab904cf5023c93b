/*
 * Uploads an IFile in two ways: to a URL with caller-supplied headers, which returns the raw HTTP
 * response, or to a pre-signed URL.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Files
{
    /// <summary>
    /// Handles file uploads.
    /// </summary>
    public interface IFileOfferer
    {
        /// <summary>
        /// Saves the file.
        /// </summary>
        Task<HttpResponseMessage> SetFile(string url, IFile file, IDictionary<string, string> headers, CancellationToken cancellationToken);

		/// <summary>
		/// Returns an Exception value instead of a response and takes no cancellation token.
		/// </summary>
		Task<System.Exception> UploadWithPreSignedUrl(IFile file, string preSignedUrl);
    }
}
