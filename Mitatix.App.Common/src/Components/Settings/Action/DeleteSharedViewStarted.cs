/*
 * Store message announcing that deletion of the shared view with the given id has begun.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Action
{
    public class DeleteSharedViewStarted : Message
    {
        public const string Type = "DeleteSharedViewStarted";

        public DeleteSharedViewStarted(string id) : base(Type)
        {
            IdToDelete = id;
        }

        public string IdToDelete { get; }
    }
}
