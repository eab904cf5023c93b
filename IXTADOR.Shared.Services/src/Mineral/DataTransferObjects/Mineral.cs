/*
 * A mineral with an optional id, a title, RGB components, a short code and a hex string, exposed
 * through colour and title interfaces, with ObjectType defaulting to the class name.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Interfaces;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class Mineral : IMineralColour, IEditableColour, IHasEditableTitle, IPolymorphicColour
    {
        public Mineral()
        {
        }

        public int? MineralId { get; set; }
        public string Title { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public string ShortCode { get; set; }
        public string RgbHex { get; set; }
        
        public string ObjectType { get; set; } = nameof(Mineral);
    }
}
