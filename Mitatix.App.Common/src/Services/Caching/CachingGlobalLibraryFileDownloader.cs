/*
 * Serves global library files from a local cache in an MvvmCross file store and downloads through
 * the base class only on a cache miss. On a miss it fetches the file, writes the bytes to a
 * uniquely named temp file, publishes an OnlineMessage, then moves the temp file into the global
 * folder so that later calls hit the cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using Mitatix.App.Common.MvxMessages;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Services.Caching
{
    public class CachingGlobalLibraryFileDownloader : S3GlobalLibraryFileDownloader, IGlobalLibraryFileDownloader
    {
        private readonly IMessenger _messenger;
        private readonly IMvxFileStore _fileStore;


        public CachingGlobalLibraryFileDownloader( IMessenger messenger, IMvxFileStore fileStore, IAuthenticationContext authenticationContext )
            : base(authenticationContext)
        {
            _messenger = messenger;
            _fileStore = fileStore;
        }


        /// <summary>
        /// Calls made through IGlobalLibraryFileDownloader land here, and both branches return a
        /// FileOnDisk over the cached location with no modified date.
        /// </summary>
        async Task<IFile> IGlobalLibraryFileDownloader.Download(File file)
        {
            var fileUrl = "Mitatix/Global/" + GetFilename( file );

            if (_fileStore.Exists(fileUrl))
                return new FileOnDisk(_fileStore, fileUrl, null);

            // Get the global file
            var globalLibraryFile = await base.Download(file);

            // Save it to the required location
            await SaveToDisk(fileUrl, globalLibraryFile);

            return new FileOnDisk(_fileStore, fileUrl, null);
        }


        private async Task SaveToDisk( string localPath, IFile file )
        {
            var stream = await file.ReadAsStream( CancellationToken.None );

            // Save to a temp file location
            _fileStore.EnsureFolderExists("Mitatix/Temp/");
            // Writing under a Guid name first means the global path is only filled once the bytes
            // are complete, so the Exists check in Download does not pick up a half-written file.
            var tempUrl = _fileStore.PathCombine("Mitatix/Temp/", Guid.NewGuid().ToString());

            _fileStore.WriteFile( tempUrl, ( await stream.ReadFully( CancellationToken.None ) ) );

            _messenger.Publish(new OnlineMessage(this));

            // Move to the normal location
            _fileStore.EnsureFolderExists("Mitatix/Global/");
            // Overwrite is true, so a copy already saved by another download is replaced instead
            // of failing the move.
            _fileStore.TryMove(tempUrl, localPath, true);
        }
    }
}
