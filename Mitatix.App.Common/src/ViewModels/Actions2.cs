/*
 * Runs the startup storage step as an async action and reports each stage by dispatching messages
 * that Model.Reduce turns into state. When the storage root could not be located, it dispatches
 * only a failure. Otherwise it migrates files when a migration is pending, deletes the old
 * location and then reports success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace Mitatix.App.Common.ViewModels
{
    public class Actions2
    {
        public class LocateOfflineStorage : AsyncAction<Model>
        {
            public new const string Type = "LocateOfflineStorage";
            private readonly IEnvironment _environment;

            public LocateOfflineStorage(IEnvironment environment) : base(Type)
            {
                _environment = environment;
            }

            public override async Task Execute(Action<Message> dispatch, Func<Model> getState,
                CancellationToken cancellationToken)
            {
                if (_environment.FailedToLocateOfflineStorageRootPath)
                {
                    dispatch(new Messages.LocateOfflineStorageFailed(new Exception("Failed to locate the application data folder, this may increase download times of some of the datasets.")));
                }
                else
                {
                    if (_environment.FileMigration != null)
                    {
                        dispatch(new Messages.MigrationStarted());
                        // Captured before migrating and used for the delete afterwards.
                        var sourcePath = _environment.FileMigration.SourcePath;
                        // Each migration callback is forwarded as a message, except the last,
                        // whose reports are dropped.
                        await _environment.MigrateFiles(prog => dispatch(new Messages.MigrationProgressChanged(prog)),
                            status => dispatch(new Messages.MigrationStatusChanged(status)),
                            gatherProgressDescription =>
                                dispatch(new Messages.MigrationDescriptionChanged(gatherProgressDescription)),
                            migrateInProg => dispatch(new Messages.MigrationMovingFiles(migrateInProg)),
                            gatherFilesInProg => { });
                        dispatch(new Messages.MigrationCleanup());
                        await Task.Delay(500); // Give file handles a moment to return.
                        // Runs after the cleanup message, so the status reads as deleting while
                        // this runs.
                        _environment.DeleteFolder(sourcePath);
                    }

                    // Dispatched whether or not a migration ran.
                    dispatch(new Messages.LocateOfflineStorageSucceeded());
                }
            }
        }
    }
}
