/*
 * Message listing the ids of the boxes currently visible; unlike the fetch messages, it names no
 * borehole. The sequence is kept as passed, without being enumerated or copied.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class VisibleBoxesMessage : Message
    {
        public const string Type = "VisibleBoxesMessage";

        public VisibleBoxesMessage(IEnumerable<string> visibleBoxIds)
            : base(Type)
        {
            VisibleBoxIds = visibleBoxIds;
        }

        public IEnumerable<string> VisibleBoxIds { get; }
    }
}
