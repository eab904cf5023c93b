/*
 * Payload shape for setting a borehole lock: a locked flag and an unlock reason.
 */
namespace IXTADOR.Shared.Services.Locks.DataTransferObjects
{
    public interface IMicroServiceBoreholeLockDataSaveFormat
    {
        bool isBoreholeLocked { get; set; }
        string unlockReason { get; set; }
    }
}
