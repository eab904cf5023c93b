/*
 * Message with no payload that marks the start of a filter change; the filter state reducer clears
 * any stored exception when it arrives.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages
{
    public class ChangeSelectedFilterStartedMessage : Message
    {
        public const string Type = "ChangeSelectedFilterStartedMessage";
        public ChangeSelectedFilterStartedMessage() : base(Type)
        {
        }
    }
}
