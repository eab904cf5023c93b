/*
 * Message with no payload, identified only by its type string, and returned by
 * `ActionCreator.StopTrayMaskEditing`.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public class StopTrayMaskEditing : Message
    {
        public const string Type = "StopTrayMaskEditing";

        public StopTrayMaskEditing()
            : base(Type)
        {
        }
    }
}
