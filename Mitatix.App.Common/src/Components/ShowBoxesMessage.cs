/*
 * Message that carries a dictionary of box display states keyed by string, tagged with its Type
 * constant so reducers can match it.
 */
using Mitatix.App.Common.Redux;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components
{

    class ShowBoxesMessage : Message
    {
        public const string Type = "ShowBoxesMessage";
        public IDictionary<string, BoxDisplayState> Boxes { get; }
        public ShowBoxesMessage(IDictionary<string, BoxDisplayState> boxes) : base(Type)
        {
            this.Boxes = boxes;
        }
    }
}
