/*
 * Holds box lock fields: holder, box id, an expiry value and a message.
 */
namespace IXTADOR.Shared.Services.Locks.DataTransferObjects
{
    public class MicroServiceBoxLockData
    {
        public string LockedBy { get; set; }
        public string BoxId { get; set; }
        public double LockExpires { get; set; }
        public string Message { get; set; }
    }
}
