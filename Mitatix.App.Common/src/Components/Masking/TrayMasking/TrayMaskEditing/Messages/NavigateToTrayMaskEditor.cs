/*
 * Message that asks to open the tray mask editor, carrying the borehole id and box id to edit.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public class NavigateToTrayMaskEditor : Message
    {
        public const string Type = "NavigateToTrayMaskEditor";

        public NavigateToTrayMaskEditor(string boreholeId, string boxId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string BoreholeId { get; }
        public string BoxId { get; }
    }
}
