using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Services.Caching
{
    /// <summary>
    /// Refreshes local copies of server files, stored as "Mitatix/{url}_{unix modified time}",
    /// asking the server at most once a minute per url unless forced.
    /// </summary>
    public class FileUpdater : IUpdateStaleFiles
    {
        private readonly IMicroServiceRequestInterface _requestInterface;
        private readonly IMvxFileStore _fileStore;
        private readonly IConnectivityWatcher _watcher;
        private readonly IMvxMessenger _messenger;
        private readonly IAuthenticationContext _authenticationContext;
        /// <summary>
        /// Keyed by url; holds the last time each url was checked, so it is not asked about again
        /// within a minute.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastCheckTimes = new Dictionary<string, DateTime>();

        public FileUpdater(
            IMicroServiceRequestInterface requestInterface,
            IMvxFileStore fileStore,
            IConnectivityWatcher watcher,
            IMvxMessenger messenger,
            IAuthenticationContext authenticationContext)
        {
            _requestInterface = requestInterface;
            _fileStore = fileStore;
            _watcher = watcher;
            _messenger = messenger;
            _authenticationContext = authenticationContext;
        }

        /// <summary>
        /// A forced call skips both the online check and the one-minute check, and sends no
        /// X-Date-Modified header, so the server cannot answer NotModified.
        /// </summary>
        public async Task UpdateFile(string url,
            DateTime dateModified,
            Action onStart = null,
            Action<DateTime> onUpdate = null,
            Action onRemove = null,
            Action onDone = null,
            Action<Exception> onFail = null,
            bool force = false)
        {
            var headers = new Dictionary<string, string>();

            // This returns quietly while offline, and onStart, onDone and onFail are never called.
            if (!force)
            {
                // If we are online and we have not checked this file for updates in the past minute ...
                if (_watcher.IsOnline && !WasCheckedInThePastMinute(url))
                {
                    // ... add last modified date to the request header
                    headers.Add("X-Date-Modified", UnixDateTimeConverter.ValueFromDate(dateModified).ToString());
                }
                else
                {
                    // We've already checked or can't check it, we're done
                    return;
                }
            }

            // Add this check time to a dictionary so we know not to check it again (until a minute has passed)
            _lastCheckTimes[url] = DateTime.Now;

            try
            {
                onStart?.Invoke();

                // Up to 10 retries on a 307, 15 seconds apart, so this call can wait more than two
                // and a half minutes.
                using (var response = await GetWithRetryIf307(url, headers, 10))
                {
                    // if the server decides we haven't changed, we're done
                    if (response.StatusCode == HttpStatusCode.NotModified)
                    {
                        onDone?.Invoke();
                        return;
                    }

                    // If the server says the file no longer exists, we're done
                    if (response.StatusCode == HttpStatusCode.Gone)
                    {
                        onRemove?.Invoke();

                        // The name is built from the local date the caller passed in, so
                        // DeleteOldFiles clears every file named the url's last path segment, an
                        // underscore and a date.
                        var localFileName = $"Mitatix/{url}_{UnixDateTimeConverter.ValueFromDate(dateModified)}";
                        var fileIndex = localFileName.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                        var folderPath = localFileName.Substring(0, fileIndex);
                        var fileName = localFileName.Substring(fileIndex + 1);

                        _fileStore.EnsureFolderExists(folderPath);
                        // The folder is ensured first so that listing its files does not fail when
                        // nothing was ever cached.
                        DeleteOldFiles(folderPath, fileName);

                        return;
                    }

                    // Save the file to disk!
                    var responseDateModified = response.GetModifiedDate();
                    // Without a modified date there is no name to store the file under, so nothing
                    // is saved.
                    if (!responseDateModified.HasValue)
                    {
                        onFail?.Invoke(new Exception("Could not update image, no DateModified header"));
                        return;
                    }

                    // The saved name carries the server's date, which the caller receives through
                    // onUpdate and must pass back next time.
                    var fileName2 = $"Mitatix/{url}_{UnixDateTimeConverter.ValueFromDate(responseDateModified.Value)}";
                    var remoteFile = new RemoteFile(await response.Content.ReadAsStringAsync(), _authenticationContext);
                    await SaveToDisk(fileName2, remoteFile);

                    onUpdate?.Invoke(responseDateModified.Value);
                    onDone?.Invoke();
                }
            }
            catch (Exception e)
            {
                onFail?.Invoke(e);
                // Clearing the check time lets the next call retry at once instead of waiting a
                // minute after a failure.
                _lastCheckTimes[url] = default(DateTime);
            }
        }

        /// <summary>
        /// A url that was never checked reads as default(DateTime), so it always counts as not
        /// checked.
        /// </summary>
        private bool WasCheckedInThePastMinute(string url)
        {
            DateTime lastCheckTime;
            _lastCheckTimes.TryGetValue(url, out lastCheckTime);
            return DateTime.Now < lastCheckTime.AddMinutes(1);
        }

        /// <summary>
        /// The download is written to a temp file first, so old copies are deleted only after the
        /// new data is fully on disk.
        /// </summary>
        private async Task SaveToDisk(string localFileName, IFile file)
        {
            var startTime = DateTime.Now;
            var stream = await file.ReadAsStream(CancellationToken.None);

            _fileStore.EnsureFolderExists("Mitatix/Temp/");
            var tempFile = _fileStore.PathCombine("Mitatix/Temp/", Guid.NewGuid().ToString());
            var data = await stream.ReadFully(CancellationToken.None);
            _fileStore.WriteFile(tempFile, data);

            _messenger.Publish(new MvxMessages.FileDownloaded(this, DateTime.Now - startTime, data.Length));

            var fileIndex = localFileName.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            var folderPath = localFileName.Substring(0, fileIndex);
            var fileName = localFileName.Substring(fileIndex + 1);
            _fileStore.EnsureFolderExists(folderPath);

            DeleteOldFiles(folderPath, fileName);

            // Overwrites any file already at the target name.
            _fileStore.TryMove(tempFile, localFileName, true);
        }

        /// <summary>
        /// Deletes every file in the folder whose name is the part of localFileName up to its last
        /// underscore followed by a date. Any error is swallowed, so old copies may remain.
        /// </summary>
        private void DeleteOldFiles(string folderPath, string localFileName)
        {

            try
            {
                // For example, "a_b_1500000000" gives "a_b_", which matches "a_b_1400000000" but not "a_b_c_1400000000".
                var namePrefix = localFileName.Substring(0, localFileName.LastIndexOf('_') + 1);

                foreach (var filePath in _fileStore.GetFilesIn(folderPath))
                {
                    // Backslashes are turned into slashes so that the name can be split on "/"
                    // whatever separator the platform returns.
                    var path = filePath.Replace("\\", "/");
                    var index = path.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                    var existingFileName = path.Substring(index + 1);
                    if (existingFileName.StartsWith(namePrefix, StringComparison.Ordinal)
                        && existingFileName.IndexOf('_', namePrefix.Length) < 0)
                    {
                        _fileStore.DeleteFile(filePath);
                    }
                }
            }
            catch
            {
            }
        }

        private async Task<HttpResponseMessage> GetWithRetryIf307(string url, Dictionary<string, string> headers, int retryCount)
        {
            var response = await _requestInterface.Request(url, headers);
            // If we got a 307 back, the URL is probably a AWS path that's out of date, try again 15 seconds later
            if (response.StatusCode == HttpStatusCode.RedirectKeepVerb && retryCount > 0)
            {
                // A 307 is not followed to its new location; the same url is requested again after
                // the delay.
                await Task.Delay(15000);
                return await GetWithRetryIf307(url, headers, retryCount - 1);
            }

            return response;
        }
    }
}
