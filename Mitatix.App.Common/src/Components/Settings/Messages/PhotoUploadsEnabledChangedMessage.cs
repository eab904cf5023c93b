/*
 * Store message carrying the new on or off value of photo uploads, marked with IPersistenceTrigger
 * and dispatched from settings.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class PhotoUploadsEnabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "PhotoUploadsEnabledChangedMessage";
        public PhotoUploadsEnabledChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
