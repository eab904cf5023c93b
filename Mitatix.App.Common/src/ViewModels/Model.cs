/*
 * Holds the startup screen state and computes the next state from each message in Reduce. Because
 * Model is a struct, Reduce changes its own copy and returns it, and the caller's value stays as
 * it was until the result is stored. A migration run sets the step to FileMigration on
 * MigrationStarted and updates progress, status and description while files move. Success then
 * moves the step to Done and navigation to NavigatedAfterDone, while a failure records only the
 * flag and a status text.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.ViewModels
{
    public struct Model
    {
        public UpdateServiceReduxComponent.StartupStep Step { get; private set; }

        public string Status { get; private set; }

        public bool UpdateInProgress { get; private set; }

        public bool UpdateComplete { get; private set; }

        public bool UpdateAvailable { get; private set; }

        public string HtmlToDisplay { get; private set; }

        public bool FailedToLocateOfflineStorageRootPath { get; private set; }

        public bool Busy { get; private set; }

        public double CopyProgressPercentage { get; set; }  // removal of private to allow manual setting for translation model not executing actions
        public string SecondaryCopyProgressDescription { get; set; }  // removal of private to allow manual setting for translation model not executing actions
        public bool MigrationInProgress { get; set; }  // removal of private to allow manual setting for translation model not executing actions

        public static Model Reduce(Model model, Message message)
        {
            // Unknown message types fall through and return the model unchanged.
            switch (message.MessageType)
            {   
                case Messages.LocateOfflineStorageFailed.Type:
                    model.UpdateAvailable = false;
                    // Step is left as it was on failure.
                    model.Status = "Failed to locate the application data folder, this may increase download times of some of the datasets.";
                    model.FailedToLocateOfflineStorageRootPath = true;
                    return model;
                case Messages.MigrationStarted.Type:
                    model.Step = UpdateServiceReduxComponent.StartupStep.FileMigration;
                    model.UpdateAvailable = false;
                    model.Busy = true;
                    model.Status = "Moving application data files to new location.";
                    return model;
                case Messages.MigrationProgressChanged.Type:
                    model.CopyProgressPercentage = message.To<Messages.MigrationProgressChanged>().Progress;
                    return model;
                case Messages.MigrationStatusChanged.Type:
                    model.Status = message.To<Messages.MigrationStatusChanged>().Status;
                    return model;
                case Messages.MigrationDescriptionChanged.Type:
                    model.SecondaryCopyProgressDescription = message.To<Messages.MigrationDescriptionChanged>().Description;
                    return model;
                case Messages.MigrationMovingFiles.Type:
                    model.MigrationInProgress = message.To<Messages.MigrationMovingFiles>().Moving;
                    // While files are being moved Busy is false; it turns true again once moving
                    // reports false.
                    model.Busy = !model.MigrationInProgress;
                    return model;
                case Messages.MigrationCleanup.Type:
                    model.Status = "Deleting old application data folders.";
                    model.Busy = true;
                    return model;
                case Messages.LocateOfflineStorageSucceeded.Type:
                    model.Step = UpdateServiceReduxComponent.StartupStep.Done;
                    // Clearing Status and the failure flag removes any text or flag left by an
                    // earlier failure.
                    model.Status = null;
                    model.Busy = false;
                    model.FailedToLocateOfflineStorageRootPath = false;
                    return model;
                case Messages.NavigatedToApp.Type:
                    model.Step = UpdateServiceReduxComponent.StartupStep.NavigatedAfterDone;
                    return model;
            }

            return model;
        }
    }
}
