/*
 * Mutable RGB colour for IHaveColour; components are plain ints with no range check.
 */
using IXTADOR.Shared.Services.General.Colour;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class MineralColour : IHaveColour
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }
}
