/*
 * Message with no payload; only its type string identifies it to whatever handles it.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers.Messages
{
    public class ClearMaskingLayersMessage : Message
    {
        public const string Type = "ClearMaskingLayersMessage";
        public ClearMaskingLayersMessage() : base(Type)
        {
        }
    }
}
