/*
 * Defines the messages the startup storage action dispatches. Each passes its Type string to the
 * Message base and carries any payload as a property. Model.Reduce switches on these Type values
 * and reads payloads through To<T>(), so every Type must be distinct, since duplicate case labels
 * would stop that switch compiling.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.ViewModels
{
    public class Messages
    {
        /// <summary>
        /// Model.Reduce writes its own fixed status text rather than reading this exception.
        /// </summary>
        public class LocateOfflineStorageFailed : Message
        {
            public const string Type = "LocateOfflineStorageFailed";
            public LocateOfflineStorageFailed(Exception exception) : base(Type)
            {
                Exception = exception;
            }

            public Exception Exception { get; set; }
        }

        public class LocateOfflineStorageSucceeded : Message
        {
            public const string Type = "LocateOfflineStorageSucceeded";

            public LocateOfflineStorageSucceeded() : base(Type)
            {
            }
        }

        public class MigrationStarted : Message
        {
            public const string Type = "MigrationStarted";

            public MigrationStarted() : base(Type)
            {
            }
        }

        /// <summary>
        /// Copied into Model.CopyProgressPercentage as the migration callback reports it.
        /// </summary>
        public class MigrationProgressChanged : Message
        {
            public const string Type = "MigrationProgressChanged";

            public MigrationProgressChanged(double progress) : base(Type)
            {
                Progress = progress;
            }

            public double Progress { get; }
        }

        public class MigrationStatusChanged : Message
        {
            public const string Type = "MigrationStatusChanged";

            public MigrationStatusChanged(string status) : base(Type)
            {
                Status = status;
            }

            public string Status { get; }
        }

        public class MigrationDescriptionChanged : Message
        {
            public const string Type = "MigrationDescriptionChanged";

            public MigrationDescriptionChanged(string description) : base(Type)
            {
                Description = description;
            }

            public string Description { get; }
        }

        /// <summary>
        /// Model.Reduce stores Moving as MigrationInProgress and sets Busy to its inverse.
        /// </summary>
        public class MigrationMovingFiles : Message
        {
            public const string Type = "MigrationMovingFiles";

            public MigrationMovingFiles(bool moving) : base(Type)
            {
                Moving = moving;
            }

            public bool Moving { get; }
        }

        public class MigrationCleanup : Message
        {
            public const string Type = "MigrationCleanup";

            public MigrationCleanup() : base(Type)
            {
            }
        }

        /// <summary>
        /// Moves the step on from Done to NavigatedAfterDone in Model.Reduce; the startup action
        /// does not dispatch it.
        /// </summary>
        public class NavigatedToApp : Message
        {
            public const string Type = "NavigatedToApp";

            public NavigatedToApp() : base(Type)
            {
            }
        }
    }
}
