/*
 * Discriminator strings for core log item JSON, each equal to the name of its constant.
 */
namespace Mitatix.App.Common.General.JsonConverters
{
    public static class CoreLogItemObjectTypes
    {
        public const string RockType = nameof(RockType);
        public const string CoreLogItemDTO = nameof(CoreLogItemDTO);
        public const string EditableRockType = nameof(EditableRockType);
    }
}
