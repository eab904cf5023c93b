/*
 * One selectable legend row holding a mineral's title, colour, short code and description, its
 * selection state, and a list of class numbers.
 */
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class MineralLegendItem : IMineralColour, ISelectableListItem
    {
        public string Title { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public string ShortCode { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }

        public List<int> ClassNumber { get; set; }
    }
}
