/*
 * Payload-free store message marked with IPersistenceTrigger; only its type string identifies it.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class DisableWorkspaceHintMessage : Message, IPersistenceTrigger
    {
        public const string Type = "DisableWorkspaceHintMessage";
        public DisableWorkspaceHintMessage() : base(Type)
        {
        }
    }
}
