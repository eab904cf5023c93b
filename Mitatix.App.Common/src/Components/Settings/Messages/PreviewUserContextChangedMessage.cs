/*
 * Store message carrying whether the user is now a preview user, marked with IPersistenceTrigger
 * so it is treated as a persistence trigger.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class PreviewUserContextChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "PreviewUserContextChangedMessage";
        public PreviewUserContextChangedMessage(bool isPreviewUser) : base(Type)
        {
            IsPreviewUser = isPreviewUser;
        }

        public bool IsPreviewUser { get; }
    }
}
