/*
 * Store message carrying whether the product finder is now disabled, marked with
 * IPersistenceTrigger and dispatched by the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class ProductFinderDisabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "ProductFinderDisabledChangedMessage";
        public ProductFinderDisabledChangedMessage(bool disabled) : base(Type)
        {
            Disabled = disabled;
        }

        public bool Disabled { get; }
    }
}
