/*
 * Presents a relative path in an MvvmCross file store as an IFile, reading its contents into
 * memory on request. Static helpers build the relative paths used for cached and auto-saved files.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Parsing;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Services.Caching
{
    public class FileOnDisk : IFile
    {
        private readonly IMvxFileStore _fileStore;
        private readonly string _path;
        public DateTime? DateModified { get; }

        public FileOnDisk(IMvxFileStore store, string path, DateTime? dateModified = null)
        {
            if( path == null )
                throw new ArgumentNullException( $"{nameof(FileOnDisk)} requires a non-null {nameof( path )} to read the file" );

            DateModified = dateModified;

            _fileStore = store;
            _path = path;
        }

        /// <summary>
        /// Loads the whole file into a byte array and wraps it in a MemoryStream. A missing file
        /// raises an exception instead of giving an empty stream, and the token is not consulted.
        /// </summary>
        public async Task<Stream> ReadAsStream(CancellationToken cancellationToken)
        {
            _fileStore.TryReadBinaryFile(_path, out var data);

            if( data == null )
                throw new Exception( $"File not found at {_path}" );

            return new MemoryStream(data);
        }

        /// <summary>
        /// There is no missing-file check here: whatever the store leaves in the out value is
        /// returned.
        /// </summary>
        public async Task<string> ReadAsString(CancellationToken cancellationToken = default)
        {
            _fileStore.TryReadTextFile(_path, out var str);
            return str;
        }

        public async Task<string> Path( CancellationToken cancellationToken = default )
        {
            return _fileStore.NativePath(_path);
        }

        /// <summary>
        /// Uses the same name_timestamp suffix as DefaultPathProvider.FilePath but rooted at
        /// "Mitatix/"; a null date gives the bare url.
        /// </summary>
        public static string GetPath( string url, DateTime? dateModified  )
        {
            if( dateModified.HasValue )
                return "Mitatix/" + url + "_" + UnixDateTimeConverter.ValueFromDate( dateModified.Value );

            return "Mitatix/" + url;
        }

        public static string GetAutoSavePath( string url, DateTime? dateModified )
        {
            if (dateModified.HasValue)
                return "Mitatix/AutoSave/" + url + "_" + UnixDateTimeConverter.ValueFromDate(dateModified.Value);

            return "Mitatix/AutoSave/" + url;
        }

        public static string GetAutoSaveFolder( string path )
        {
            return "Mitatix/AutoSave/" + path;
        }
    }
}
