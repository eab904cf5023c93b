/*
 * Store message carrying whether default workspaces are now disabled, marked with
 * IPersistenceTrigger and dispatched by the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class DefaultWorkspacesDisabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "DefaultWorkspacesDisabledChangedMessage";
        public DefaultWorkspacesDisabledChangedMessage(bool disabled) : base(Type)
        {
            Disabled = disabled;
        }

        public bool Disabled { get; }
    }
}
