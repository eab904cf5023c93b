/*
 * Message with no payload, identified only by its type string, that
 * `ActionCreator.ClearBoxMaskEditingError` returns.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public class ClearTrayMaskEditingError : Message
    {
        public const string Type = "ClearTrayMaskEditingError";

        public ClearTrayMaskEditingError()
            : base(Type)
        {
        }
    }
}
