/*
 * Carries the id of a shared view whose deletion failed, together with the exception that caused
 * the failure, as a store message.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Action
{
    public class DeleteSharedViewFailed : Message
    {
        public const string Type = "DeleteSharedViewFailed";

        public DeleteSharedViewFailed(string id, Exception exception) : base(Type)
        {
            IdToDelete = id;
            Exception = exception;
        }

        public string IdToDelete { get; }

        public Exception Exception { get; }
    }
}
