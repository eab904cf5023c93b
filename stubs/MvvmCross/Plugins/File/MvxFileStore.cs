// Stand-in for the MvvmCross File plugin's desktop file store (MvvmCross is not served by any
// registry here), on the real disk. A relative store path such as "Mitatix/Cache/x" lies under the
// root folder given to the constructor; a rooted path is used as it is. Either kind may use "\" or
// "/" between folders. Files and folders are listed by their full native paths, which the store
// takes back as they are. Writing a file replaces it whole; its folder must exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MvvmCross.Plugins.File
{
    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _rootFolder;

        public MvxFileStore(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        public string NativePath(string path)
        {
            var native = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(native) ? native : Path.Combine(_rootFolder, native);
        }

        public string PathCombine(string items0, string items1)
        {
            return Path.Combine(items0, items1);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(NativePath(path));
        }

        public bool FolderExists(string folderPath)
        {
            return Directory.Exists(NativePath(folderPath));
        }

        public void EnsureFolderExists(string folderPath)
        {
            Directory.CreateDirectory(NativePath(folderPath));
        }

        public IEnumerable<string> GetFilesIn(string folderPath)
        {
            return Directory.GetFiles(NativePath(folderPath));
        }

        public IEnumerable<string> GetFoldersIn(string folderPath)
        {
            return Directory.GetDirectories(NativePath(folderPath));
        }

        /// <summary>False, with null contents, when the file is missing or cannot be read.</summary>
        public bool TryReadTextFile(string path, out string contents)
        {
            try
            {
                contents = System.IO.File.ReadAllText(NativePath(path), Encoding.UTF8);
                return true;
            }
            catch (IOException)
            {
                contents = null;
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                contents = null;
                return false;
            }
        }

        /// <summary>False, with null contents, when the file is missing or cannot be read.</summary>
        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            try
            {
                contents = System.IO.File.ReadAllBytes(NativePath(path));
                return true;
            }
            catch (IOException)
            {
                contents = null;
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                contents = null;
                return false;
            }
        }

        public void WriteFile(string path, string contents)
        {
            System.IO.File.WriteAllText(NativePath(path), contents);
        }

        public void WriteFile(string path, IEnumerable<byte> contents)
        {
            System.IO.File.WriteAllBytes(NativePath(path), contents as byte[] ?? contents.ToArray());
        }

        public Stream OpenRead(string path)
        {
            return System.IO.File.OpenRead(NativePath(path));
        }

        /// <summary>Opens the file for writing from its start, creating it when missing.</summary>
        public Stream OpenWrite(string path)
        {
            return System.IO.File.OpenWrite(NativePath(path));
        }

        /// <summary>False when the source is missing, or the target exists and may not be overwritten.</summary>
        public bool TryMove(string from, string to, bool overwrite)
        {
            var source = NativePath(from);
            var target = NativePath(to);
            if (!System.IO.File.Exists(source) || (System.IO.File.Exists(target) && !overwrite))
            {
                return false;
            }
            if (System.IO.File.Exists(target))
            {
                System.IO.File.Delete(target);
            }
            System.IO.File.Move(source, target);
            return true;
        }

        /// <summary>False when the source is missing, or the target exists and may not be overwritten.</summary>
        public bool TryCopy(string from, string to, bool overwrite)
        {
            var source = NativePath(from);
            var target = NativePath(to);
            if (!System.IO.File.Exists(source) || (System.IO.File.Exists(target) && !overwrite))
            {
                return false;
            }
            System.IO.File.Copy(source, target, overwrite);
            return true;
        }

        public void DeleteFile(string path)
        {
            System.IO.File.Delete(NativePath(path));
        }

        public void DeleteFolder(string folderPath, bool recursive)
        {
            Directory.Delete(NativePath(folderPath), recursive);
        }
    }
}
