/*
 * Store message carrying the new on or off value of the accelerated spectral loading setting, sent
 * from the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class AcceleratedSpectralLoadingEnabledChangedMessage : Message
    {
        public const string Type = "AcceleratedSpectralLoadingEnabledChangedMessage";
        public bool IsEnabled { get; }
        public AcceleratedSpectralLoadingEnabledChangedMessage(bool isEnabled) : base(Type)
        {
            IsEnabled = isEnabled;
        }
    }
}
