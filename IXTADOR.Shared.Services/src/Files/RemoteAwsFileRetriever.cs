/*
 * Resolves a file location through the request interface and wraps it as a RemoteFile that shares
 * this retriever's authentication context, so later reads of that file carry the same proxy
 * credentials.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
namespace IXTADOR.Shared.Services.Files
{
    public class RemoteAwsFileRetriever : IFileRetriever
    {
        private readonly IMicroServiceRequestInterface _requestInterface;
        private readonly IAuthenticationContext _authenticationContext;
        public RemoteAwsFileRetriever(IMicroServiceRequestInterface requestInterface, IAuthenticationContext authenticationContext)
        {
            _requestInterface = requestInterface;
            _authenticationContext = authenticationContext;
        }
        public async Task<IFile> GetFile(string url, DateTime? dateModified)
        {
            // The response payload is used as the file's URL, not as its content; dateModified is
            // passed through to the request.
            var cachebleString = await _requestInterface.Request<string>( url, dateModified );
            return new RemoteFile(cachebleString.Data, _authenticationContext);
        }
        public async Task<IFile> GetLatestFile(string url)
        {
            var cachebleString = await _requestInterface.Request<string>(url);
            return new RemoteFile(cachebleString, _authenticationContext);
        }
    }
}
