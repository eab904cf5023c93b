/*
 * Deletes the local auto-save folder for a url, mapping the url to a folder path through
 * FileOnDisk and removing the folder only if it exists.
 */
using MvvmCross.Platform;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.AutoSave
{
    public class LocalStorageAutoSaveFolderDeleter : IAutoSaveFolderDeleter
    {
        readonly IMvxFileStore _fileStore;
        readonly IMvxMessenger _messenger;

        public LocalStorageAutoSaveFolderDeleter(IMvxFileStore fileStore, IMvxMessenger messenger)
        {
            _fileStore = fileStore;
            _messenger = messenger;
        }

        public async Task DeleteFolder(string url)
        {
            var folder = GetFolder(url);
            if (_fileStore.FolderExists(folder))
            {
                // The true argument removes the folder together with its contents, and the
                // existence check above means a missing folder is skipped.
                _fileStore.DeleteFolder(folder, true);
            }
        }

        static string GetFolder(string path)
        {
            return FileOnDisk.GetAutoSaveFolder(path);
        }
    }
}
