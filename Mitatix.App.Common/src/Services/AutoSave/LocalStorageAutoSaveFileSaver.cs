using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.AutoSave.Messages;
using Mitatix.App.Common.Services.Caching;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Parsing;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Services.AutoSave
{
    /// <summary>
    /// Writes files under the auto-save path or over the original path, always going through a
    /// temporary file first.
    /// </summary>
    public class LocalStorageAutoSaveFileSaver : IAutoSaveFileSaver
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IMvxMessenger _messenger;
        private readonly IStore<App.Common.Components.AppState> _store;

        public LocalStorageAutoSaveFileSaver(IMvxFileStore fileStore,
                                             IMvxMessenger messenger,
                                             IStore<App.Common.Components.AppState> store)
        {
            _fileStore = fileStore;
            _messenger = messenger;
            _store = store;
        }

        /// <summary>
        /// Saves the file to the auto save directory
        /// </summary>
        /// <param name="file">Not nullable</param>
        /// <param name="url">Not nullable</param>
        /// <param name="dateModified"></param>
        /// <returns></returns>
        public async Task SaveFile(IFile file, string url, DateTime? dateModified = null)
        {
            var path = GetAutoSavePath(url, dateModified);
            await SaveToDisk(path, file);
        }

        /// <summary>
        /// Overwrites the original file with the latest version of what is on the device
        /// </summary>
        /// <param name="file"></param>
        /// <param name="url"></param>
        /// <param name="dateModified"></param>
        /// <returns></returns>
        public async Task OverwriteOriginalFile(IFile file, string url, DateTime? dateModified = null)
        {
            // With no date given, the date recorded on disk picks the original path; if none is
            // recorded the path is built with a null date.
            if (!dateModified.HasValue) {
                dateModified = GetModifiedDateFromDisk(url);
            }

            var path = GetOriginalPath(url, dateModified);
            await SaveToDisk(path, file);
        }

        private static string GetAutoSavePath(string url, DateTime? dateModified)
        {
            return FileOnDisk.GetAutoSavePath(url, dateModified);
        }

        private static string GetOriginalPath(string url, DateTime? dateModified)
        {
            return FileOnDisk.GetPath(url, dateModified);
        }

        private DateTime? GetModifiedDateFromDisk(string url)
        {
            var dateFilename = "Mitatix/DateModified/" + url + "/value";
            if (_fileStore.Exists(dateFilename) && _fileStore.TryReadTextFile(dateFilename, out var value)) {
                return UnixDateTimeConverter.DateFromString(value);
            }

            return null;
        }

        /// <summary>
        /// Order matters: the full content goes to a temp file before the move, so an interrupted
        /// write leaves the target untouched.
        /// </summary>
        private async Task SaveToDisk(string localFileName, IFile file)
        {
            var startTime = DateTime.Now;
            var stream = await file.ReadAsStream(CancellationToken.None);

            //Although the calling method ensured that the file allowed write, we want to avoid writing directly
            //to the local filename to ensure that we don't corrupt the file if something goes awry while writing
            _fileStore.EnsureFolderExists("Mitatix/Temp/");
            // A new Guid per save keeps concurrent saves from sharing a temp file.
            var tempFile = _fileStore.PathCombine("Mitatix/Temp/", Guid.NewGuid().ToString());

            var bytes = await stream.ReadFully(CancellationToken.None);

            _fileStore.WriteFile(tempFile, bytes);

            // Dispatched once the temp write finishes and before the move, so the duration
            // excludes the move and the message arrives even if the move fails.
            _store.Dispatch(new FileAutoSaved(localFileName, DateTime.Now - startTime, bytes.Length));

            // Assumes at least one '/' in the target path; with none, position is -1 and Substring
            // throws.
            var position = localFileName.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            var folders = localFileName.Substring(0, position);
            _fileStore.EnsureFolderExists(folders);
            // Overwrite is true, so an existing target is replaced; the TryMove result is not
            // checked.
            _fileStore.TryMove(tempFile, localFileName, true);
        }
    }
}
