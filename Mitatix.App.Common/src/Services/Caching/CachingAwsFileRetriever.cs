/*
 * Serves remote files from a local disk cache and downloads them over HTTP only when needed. Each
 * URL's contents are stored under a path built from the URL and a modified date, and a separate
 * "value" file holds the last date the server reported in its X-Date-Modified header. GetFile
 * prefers the copy for the exact date asked for, while GetLatestFile sends the stored date so the
 * server can answer 304 Not Modified. Both download paths write the body to a temporary file, move
 * it into place, then record the new date and return a FileOnDisk.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.Authentication;
using MvvmCross.Plugins.Messenger;
using Mitatix.App.Common.MvxMessages;
using IXTADOR.Shared.Services.General.Parsing;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mitatix.App.Common.Services.Caching
{
    public class CachingAwsFileRetriever : RemoteAwsFileRetriever, IFileRetriever
    {
        private readonly IMicroServiceRequestInterface _requestInterface;
        private readonly IMvxFileStore _fileStore;
        private readonly IMvxMessenger _messenger;
        private readonly IConnectivityWatcher _connectivityWatcher;
        private readonly IAuthenticationContext _authenticationContext;

        public CachingAwsFileRetriever(IMicroServiceRequestInterface requestInterface, IMvxFileStore fileStore, IMvxMessenger messenger, IConnectivityWatcher connectivityWatcher, IAuthenticationContext authenticationContext) : base(requestInterface, authenticationContext)
        {
            _requestInterface = requestInterface;
            _fileStore = fileStore;
            _messenger = messenger;
            _connectivityWatcher = connectivityWatcher;
            _authenticationContext = authenticationContext;
        }

        /// <summary>
        /// Both retrieval methods are explicit interface implementations, so callers can reach them
        /// only through an IFileRetriever reference.
        /// </summary>
        async Task<IFile> IFileRetriever.GetFile(string url, DateTime? dateModified)
        {
            var localFileName = GetPath(url, dateModified);
            if (_fileStore.Exists(localFileName))
                return new FileOnDisk(_fileStore, localFileName, dateModified);

            var dateModifiedOnDisk = GetModifiedDateFromDisk(url);

            if (dateModifiedOnDisk == null)
            {
                return await DownloadFile(url, dateModified);
            }
            else if (dateModified == null || dateModifiedOnDisk.Value == dateModified || !_connectivityWatcher.IsOnline)
            {
                localFileName = GetPath(url, dateModifiedOnDisk);
                if (_fileStore.Exists(localFileName))
                    return new FileOnDisk(_fileStore, localFileName, dateModifiedOnDisk);
            }
            return await DownloadFile(url, dateModified);
        }

        async Task<IFile> IFileRetriever.GetLatestFile(string url)
        {
            // The stored date decides the branch: online with a date makes a conditional request,
            // offline with a date returns the cached path without checking that the file exists,
            // and online with no date downloads outright.
            var dateModified = GetModifiedDateFromDisk(url);
            if (dateModified != null && _connectivityWatcher.IsOnline)
            {
                // The stored date is sent back in Unix form, so an unchanged file can be answered
                // with 304 instead of its body.
                var headers = new Dictionary<string, string> { { "X-Date-Modified", UnixDateTimeConverter.ValueFromDate(dateModified.Value).ToString() } };


                return await DownloadLatestFile(url, dateModified, headers);
            }
            else if (dateModified != null)
            {
                var localFileName = GetPath(url, dateModified);
                return new FileOnDisk(_fileStore, localFileName, dateModified);
            }
            else if (_connectivityWatcher.IsOnline)
            {
                return await DownloadFile(url, dateModified);
            }
            // Offline with no stored date there is nothing to return, so callers must handle null.
            return null;
        }

        private async Task<IFile> DownloadFile(string url, DateTime? dateModified)
        {
            using (var response = await _requestInterface.Request(url, null))
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                // When the header is absent, FirstOrDefault yields a default pair whose Value is
                // null, so the null-conditional leaves dateModified as the caller passed it.
                var header = response.Headers.FirstOrDefault(x => x.Key == "X-Date-Modified");
                var values = header.Value;
                var value = values?.FirstOrDefault();
                if (value != null)
                    dateModified = UnixDateTimeConverter.DateFromString(value);
                var localFileName = GetPath(url, dateModified);
                var result = new RemoteFile(await response.Content.ReadAsStringAsync(), _authenticationContext);
                await SaveToDisk(localFileName, result);
                // The date file is only rewritten when the server sent a date, so content saved
                // without one leaves the previous stored date in place.
                if (value != null)
                    SaveDateModified(url, value);
                return new FileOnDisk(_fileStore, localFileName, dateModified);
            }
        }

        private async Task<IFile> DownloadLatestFile(string url, DateTime? dateModified, IDictionary<string, string> headers)
        {
            using (var response = await _requestInterface.Request(url, headers))
            {
                // A 304 counts as success here because it means the copy on disk is still current.
                if (!response.IsSuccessStatusCode && response.StatusCode != System.Net.HttpStatusCode.NotModified)
                    return null;
                // The path is built from the date already on disk; a 200 response with a new date
                // saves the new content under that new date's path instead.
                var localFileName = GetPath(url, dateModified);
                if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
                    return new FileOnDisk(_fileStore, localFileName, dateModified);

                var header = response.Headers.FirstOrDefault(x => x.Key == "X-Date-Modified");
                var values = header.Value;
                var value = values?.FirstOrDefault();
                if (value != null)
                    dateModified = UnixDateTimeConverter.DateFromString(value);
                localFileName = GetPath(url, dateModified);
                var result = new RemoteFile(await response.Content.ReadAsStringAsync(), _authenticationContext);
                await SaveToDisk(localFileName, result);
                if (value != null)
                    SaveDateModified(url, value);
                return new FileOnDisk(_fileStore, localFileName, dateModified);
            }
        }

        private static string GetPath(string url, DateTime? dateModified)
        {
            return FileOnDisk.GetPath(url, dateModified);
        }

        private DateTime? GetModifiedDateFromDisk(string url)
        {
            // The URL is used as is inside the path, so each URL gets its own folder holding one
            // "value" file.
            var dateModifiedFileName = $"Mitatix/DateModified/{url}/value";
            if (_fileStore.Exists(dateModifiedFileName))
            {
                string dateModifiedString;
                if (_fileStore.TryReadTextFile(dateModifiedFileName, out dateModifiedString))
                {
                    return UnixDateTimeConverter.DateFromString(dateModifiedString);
                }
            }
            return null;
        }

        private void SaveDateModified(string url, string dateModified)
        {
            var folder = $"Mitatix/DateModified/{url}";
            var fileName = $"{folder}/value";
            // The old value is removed before the null check, so passing null clears the stored
            // date rather than leaving it behind.
            if (_fileStore.Exists(fileName))
                _fileStore.DeleteFile(fileName);
            if (dateModified == null)
                return;
            _fileStore.EnsureFolderExists(folder);
            _fileStore.WriteFile(fileName, dateModified);
        }

        private async Task SaveToDisk(string localFileName, IFile file)
        {
            // The start time feeds the FileDownloaded message, which reports elapsed time and byte
            // count.
            var startTime = DateTime.Now;
            var stream = await file.ReadAsStream(CancellationToken.None);
            _fileStore.EnsureFolderExists("Mitatix/Temp/");
            // A new GUID name gives each write its own temporary file, so a partly written file
            // never sits at the final path.
            var temporaryFileName = _fileStore.PathCombine("Mitatix/Temp/", Guid.NewGuid().ToString());
            var data = await stream.ReadFully(CancellationToken.None);
            _fileStore.WriteFile(temporaryFileName, data);
            _messenger.Publish(new FileDownloaded(this, DateTime.Now - startTime, data.Length));

            //Ensure the folder exists in the file system
            var index = localFileName.LastIndexOf("/", StringComparison.Ordinal);
            var folder = localFileName.Substring(0, index);
            _fileStore.EnsureFolderExists(folder);

            // Moving with overwrite set replaces any copy already stored at the destination path.
            _fileStore.TryMove(temporaryFileName, localFileName, true);
        }
    }
}
