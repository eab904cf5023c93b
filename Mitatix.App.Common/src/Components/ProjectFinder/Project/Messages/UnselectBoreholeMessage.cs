/*
 * Requests that the current borehole selection be cleared. An options struct controls whether edit
 * state is kept.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public struct UnselectBoreholeOptions
    {
        public bool KeepEditState { get; set; }
    }

    public class UnselectBoreholeMessage : Message
    {
        public const string Type = "UnselectBoreholeMessage";

        /// <summary>
        /// With no argument, default(UnselectBoreholeOptions) leaves KeepEditState false, so the
        /// message does not ask to keep edit state.
        /// </summary>
        public UnselectBoreholeMessage(UnselectBoreholeOptions options = default(UnselectBoreholeOptions)) : base(Type)
        {
            KeepEditState = options.KeepEditState;
        }

        public bool KeepEditState { get; }
    }
}
