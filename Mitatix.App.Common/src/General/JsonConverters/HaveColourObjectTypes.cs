/*
 * Discriminator strings that name the coloured object types in JSON. Because they use nameof,
 * renaming a constant also changes the string that is written and expected.
 */
using IXTADOR.Shared.Services.General.Colour;

namespace Mitatix.App.Common.General.JsonConverters
{
    public static class HaveColourObjectTypes
    {
        public const string Mineral = nameof(Mineral);
        public const string MineralGroup = nameof(MineralGroup);
        public const string EditableUsedMineralGroupModel = nameof(EditableUsedMineralGroupModel);
        public const string DisplayLithology = nameof(DisplayLithology);
        public const string HaveColour = nameof(HaveColour);
        public const string DisplayMineral = nameof(DisplayMineral);
    }
}
