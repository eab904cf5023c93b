/*
 * Payload-free store message marked with IPersistenceTrigger; its type string alone identifies it.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class HideDragDropHintMessage : Message, IPersistenceTrigger
    {
        public const string Type = "HideDragDropHintMessage";

        public HideDragDropHintMessage() : base(Type)
        {
        }
    }
}
