/*
 * Implements the first data upgrade, which matches when no version is stored because FromVersion
 * is null. DeleteFolder works bottom-up. It removes subfolders first, then files one by one, and
 * removes the folder itself only when everything beneath it was removed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Services.Upgrade
{
    /// <summary>
    /// First upgrade: clears every folder under "Mitatix/" whose name does not end in "Cache".
    /// </summary>
    public class Upgrade_Null_To_1 : IUpgrade
    {
        private readonly IMvxFileStore _fileStore;

        public string FromVersion => null;
        public string ToVersion => "1";

        public Upgrade_Null_To_1(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        public async Task<bool> Upgrade()
        {
            // DeleteFolder's results are not checked here, so Upgrade returns true even if some
            // folder remains.
            foreach (var folder in _fileStore.GetFoldersIn("Mitatix/"))
            {
                if (!folder.EndsWith("Cache"))
                    DeleteFolder(folder);
            }

            return true;
        }

        private bool DeleteFolder(string folderToDelete)
        {
            var success = true;

            if (!_fileStore.FolderExists(folderToDelete))
                return true;

            foreach (var folder in _fileStore.GetFoldersIn(folderToDelete))
            {
                // Because && short-circuits, once one subfolder fails, its remaining siblings are
                // not visited.
                success = success && DeleteFolder(folder);
            }

            if (!_fileStore.FolderExists(folderToDelete))
                return true;

            foreach (var file in _fileStore.GetFilesIn(folderToDelete))
            {
                try
                {
                    _fileStore.DeleteFile(file);
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            // This is reached with success still true only when every file and subfolder was
            // deleted. Otherwise the folder stays and false goes back to the caller.
            if (success)
            {
                try
                {
                    _fileStore.DeleteFolder(folderToDelete, true);
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;
        }
    }
}
