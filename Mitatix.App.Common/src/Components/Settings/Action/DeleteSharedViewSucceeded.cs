/*
 * Store message reporting that the shared view with the given id was deleted.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Action
{
    public class DeleteSharedViewSucceeded : Message
    {
        public const string Type = "DeleteSharedViewSucceeded";

        public DeleteSharedViewSucceeded(string id) : base(Type)
        {
            DeletedId = id;
        }

        public string DeletedId { get; }
    }
}
