/*
 * Tray kinds; Unknown is -1, so an uninitialised value reads as NotApplicable, not as Unknown.
 */
namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public enum TrayTypeEnum
    {
        Unknown = -1,
        NotApplicable = 0,
        ChipTray = 1,
        CoreTray = 2,
    }
}
