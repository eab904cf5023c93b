using System;
using System.Threading.Tasks;
using Mitatix.App.Common.Services.Caching;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Parsing;
using MvvmCross.Plugins.File;
using static System.String;

namespace Mitatix.App.Common.Services.AutoSave
{
    /// <summary>
    /// Resolves an auto-saved copy of a file on local storage, returning null rather than throwing
    /// when nothing usable is found.
    /// </summary>
    public class LocalStorageAutoSaveFileLoader : IAutoSaveFileLoader
    {
        private readonly IMvxFileStore _fileStore;
        
        public LocalStorageAutoSaveFileLoader(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        /// <summary>
        /// Never throws: any exception while resolving the path or probing storage yields null.
        /// </summary>
        public async Task<IFile> LoadFile(string url, DateTime? dateModified = null)
        {
            try {
                var path = GetPath(url, dateModified);

                //We support exact matches for now.  First try to find a file that has the passed
                //in date modified matching the filesystem's
                if (_fileStore.Exists(path)) {
                    return new FileOnDisk(_fileStore, path, dateModified);
                }

                //If we don't have an exact match, try to load that which what we have saved in the filesystem.  This is
                //more appropriate for our use case presently.
                var modifiedDate = GetModifiedDateFromDisk(url);
                // Without a date recorded for this url there is no second path to try.
                if (!modifiedDate.HasValue) {
                    return null;
                }

                // Falls back to the date recorded on disk, so a caller with a stale or missing
                // date still gets the saved copy.
                path = GetPath(url, modifiedDate);
                if (_fileStore.Exists(path)) {
                    return new FileOnDisk(_fileStore, path, modifiedDate);
                }
            }
            catch (Exception) {
                return null;
            }

            return null;
        }

        private static string GetPath(string url, DateTime? dateModified)
        {
            return FileOnDisk.GetAutoSavePath(url, dateModified);
        }

        /// <summary>
        /// Reads the same date record as the saver, so both resolve the same path for a url.
        /// </summary>
        private DateTime? GetModifiedDateFromDisk(string url)
        {
            var dateFilename = "Mitatix/DateModified/" + url + "/value";
            if (_fileStore.Exists(dateFilename) && _fileStore.TryReadTextFile(dateFilename, out var value)) {
                return UnixDateTimeConverter.DateFromString(value);
            }

            return null;
        }
    }
}
