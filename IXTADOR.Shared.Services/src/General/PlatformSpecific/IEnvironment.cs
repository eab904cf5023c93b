using System;
using IXTADOR.Shared.Services.Authentication;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    /// <summary>
    /// How a byte size should be semantically presented to the user. E.g. In kB, MB, or GB.
    /// </summary>
    public enum DataVolumeSymbolEnum
    {
        /// <summary>
        /// Units climb by size; NA covers a size that fits no symbol.
        /// </summary>
        kB,
        MB,
        GB,
        TB,
        NA,
    }

    /// <summary>
    /// Provides convenient methods to access basic platform operations
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// The name of the application needed for identification purpose (e.g. on mining portal)
        /// </summary>
        string ApplicationName { get; set; }

        /// <summary>
        /// The version of the application
        /// </summary>
        string ApplicationVersion { get; set; }

        /// <summary>
        /// The UserAgent header (app id etc)
        /// </summary>
        HttpHeader UserAgent { get; }

        /// <summary>
        /// Path to offline storage directory
        /// </summary>
        string OffLineStorageRootPath { get; set; }

        /// <summary>
        /// The size in bytes on disk of the contents within the OffLineStorageRootPath.
        /// </summary>
        long OffLineStorageSizeOnDisk { get; }
        /// <summary>
        /// Storage root as first located, kept apart from the current OffLineStorageRootPath.
        /// </summary>
        string OriginalStorageRootPath { get; }
        /// <summary>
        /// Folder that exports and print views are written to.
        /// </summary>
        string ExportLocation { get; set; }

        /// <summary>
        /// Persist preferences
        /// </summary>
        void Save();

        /// <summary>
        /// Restart the applications
        /// </summary>
        void Restart();

        /// <summary>
        /// Asks the platform to open the file or folder from the given path.
        /// </summary>
        /// <param name="path">The path of the file or folder to open.</param>
        void Open(string path);

        /// <summary>
        /// Ask the OS to open the given url in a browser
        /// </summary>
        /// <param name="url">URL to open</param>
        void OpenBrowser(string url);

        /// <summary>
        /// Describes the file migration that MigrateFiles carries out.
        /// </summary>
        FileMigrationInstruction FileMigration { get; set; }
        /// <summary>
        /// Reports progress, status text, a progress description, and separate flags for migrating
        /// and gathering files through the callbacks.
        /// </summary>
        Task MigrateFiles(Action<double> progressCallback, Action<string> statusCallback, Action<string> progressDescriptionCallback, Action<bool> migrateInProgressCallback, Action<bool> gatherFilesInProgressCallback);

        /// <summary>
        /// Gets the total size on disk of the core physical store information.
        /// </summary>
        /// <returns></returns>
        long GetTotalFileSizeOnDisk();

        /// <summary>
        /// Gets the most semantically appropriate symbol by which data size in given bytes should
        /// be presented to the user.
        /// </summary>
        /// <param name="dataRemaining"></param>
        /// <returns></returns>
        DataVolumeSymbolEnum GetDataVolumeSymbol(double dataRemaining);

        /// <summary>
         /// Deletes a folder tree and all contents.
         /// </summary>
         /// <param name="path"></param>
        void DeleteFolder(string path);

        /// <summary>
        /// Returns the path if it exists, otherwise it creates it at the given path anyway.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string ConfirmPathExists(string path);

        /// <summary>
        /// Checks for the path without creating it, unlike ConfirmPathExists.
        /// </summary>
        bool PathExists(string path);

        /// <summary>
        /// Set when the offline storage root could not be found, so callers can fall back.
        /// </summary>
        bool FailedToLocateOfflineStorageRootPath { get; set; }

        /// <summary>
        /// Storage root used temporarily while the configured root is unavailable or changing.
        /// </summary>
        string InterimOffLineStorageRootPath { get; set; }
        /// <summary>
        /// Overload without an angle; the rotation amount is left to the implementation.
        /// </summary>
        void RotateAndSave(string inputPath, string outputPath);
        void RotateAndSave(string inputPath, string outputPath, int degrees);
        /// <summary>
        /// Writes the rotated image to a temporary location and returns that path.
        /// </summary>
        string RotateToTemp(string inputPath, int degrees);
        void DeleteFile(string path);
        /// <summary>
        /// Settable identifier of this installation.
        /// </summary>
        string UniqueId { get; set; }
        /// <summary>
        /// Returns the contents of a bundled resource at the given path.
        /// </summary>
        string ReadResourceFile(string path);
    }
}
