// Stand-in for the MvvmCross File plugin (MvvmCross is not served by any registry here), written
// from Mitatix.App.Common's calls on IMvxFileStore.
using System.Collections.Generic;
using System.IO;

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        /// <summary>The full path on this machine of a store path.</summary>
        string NativePath(string path);

        string PathCombine(string items0, string items1);

        bool Exists(string path);

        bool FolderExists(string folderPath);

        void EnsureFolderExists(string folderPath);

        IEnumerable<string> GetFilesIn(string folderPath);

        IEnumerable<string> GetFoldersIn(string folderPath);

        bool TryReadTextFile(string path, out string contents);

        bool TryReadBinaryFile(string path, out byte[] contents);

        void WriteFile(string path, string contents);

        void WriteFile(string path, IEnumerable<byte> contents);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        bool TryMove(string from, string to, bool overwrite);

        bool TryCopy(string from, string to, bool overwrite);

        void DeleteFile(string path);

        void DeleteFolder(string folderPath, bool recursive);
    }
}
