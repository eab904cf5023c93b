/*
 * Keeps a flat cache of strings on disk, keyed by resource name: each member turns the name into
 * the same file path through GetKey and GetPath, then reads, writes, deletes, moves or copies that
 * file. Failed reads, moves and copies come back as null or false, but failed saves and deletes
 * are dropped, so callers cannot tell them from successful ones.
 */
using System;
using PlatformDataStore = IXTADOR.Shared.Services.General.PlatformSpecific.IDataStore;
using PCLCrypto;
using MvvmCross.Plugins.File;
using System.Text;

namespace Mitatix.App.Common.Services.Caching
{
    /// <summary>
    /// Stores text under Mitatix/Cache, with each resource mapped to a file named from a hash of
    /// it.
    /// </summary>
    public class DiskDataStore : PlatformDataStore
    {
        readonly IMvxFileStore _fileStore;

        public DiskDataStore(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
            // Creating the folder here lets the other members write straight to cache paths
            // without checking for it first.
            _fileStore.EnsureFolderExists(CacheFolder);
        }

        public string Get(string resource)
        {
            var filenameKey = GetPath(GetKey(resource));

            // A missing file and an unreadable one both give null, so callers see either one as a
            // cache miss.
            if (!_fileStore.Exists(filenameKey))
                return null;

            string data;
            if (!_fileStore.TryReadTextFile(filenameKey, out data))
                return null;

            return data;
        }

        public void Save(string resource, string data)
        {
            var filenameKey = GetPath(GetKey(resource));

            try
            {
                _fileStore.WriteFile(filenameKey, data);
            }
            catch (Exception)
            {
                // not much we can do at this point
            }
        }

        public System.IO.Stream GetWriteStream(string resource, bool clearFileContents)
        {
            var filename = GetPath(GetKey(resource));
            // Writing an empty string first makes the stream start on an empty file; if that write
            // fails, null is returned rather than a stream over the old content.
            if (clearFileContents)
            {
                try
                {
                    _fileStore.WriteFile(filename, string.Empty);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            try
            {
                // The caller owns the returned stream and must dispose it; null means the file
                // could not be opened.
                return _fileStore.OpenWrite(filename);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Delete(string resource)
        {
            var filenameKey = GetPath(GetKey(resource));

            if (_fileStore.Exists(filenameKey))
            {
                try
                {
                    _fileStore.DeleteFile(filenameKey);
                }
                catch (Exception)
                {
                    // this really... just makes me sad
                    // what a sad file-state you've found yourself in...
                }
            }
        }

        public bool Move(string oldResource, string newResource)
        {
            var oldKey = GetKey(oldResource);
            var newKey = GetKey(newResource);

            var oldPath = GetPath(oldKey);
            var newPath = GetPath(newKey);

            if (_fileStore.Exists(oldPath))
            {
                try
                {
                    // The true flag lets the move replace an existing destination, and false comes
                    // back alike for a missing source, a failed move or a thrown exception.
                    return _fileStore.TryMove(oldPath, newPath, true);
                }
                catch (Exception)
                {
                    // this really... just makes me sad
                    // what a sad file-state you've found yourself in...
                }
            }

            return false;
        }

        public bool Copy(string sourceResource, string destinationResource)
        {
            var sourceKey = GetKey(sourceResource);
            var destinationKey = GetKey(destinationResource);

            var sourcePath = GetPath(sourceKey);
            var destinationPath = GetPath(destinationKey);

            if (_fileStore.Exists(sourcePath))
            {
                try
                {
                    // As with Move, an existing destination is overwritten and every failure path
                    // ends in false.
                    return _fileStore.TryCopy(sourcePath, destinationPath, true);
                }
                catch (Exception)
                {
                    // this really... just makes me sad
                    // what a sad file-state you've found yourself in...
                }
            }

            return false;
        }

        static string GetKey(string resource)
        {
            var input = Encoding.UTF8.GetBytes(resource);
            // SHA-1 gives 20 bytes, which Base64 turns into 28 characters ending in one '=';
            // replacing '/' with 'A' keeps the name from being read as a subfolder of the cache
            // folder.
            return Convert.ToBase64String(WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha1).HashData(input)).Replace('/', 'A');
        }

        const string CacheFolder = "Mitatix/Cache";
        static string GetPath(string fileName)
        {
            return $"{CacheFolder}/{fileName}";
        }
    }
}
