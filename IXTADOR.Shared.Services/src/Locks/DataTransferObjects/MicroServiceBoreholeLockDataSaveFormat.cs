/*
 * These are request bodies for locking or unlocking a borehole. The lowercase property names are
 * serialized exactly as written, and the spectral variant adds a completion flag.
 */
namespace IXTADOR.Shared.Services.Locks.DataTransferObjects
{
    public class MicroServiceBoreholeLockDataSaveFormat : IMicroServiceBoreholeLockDataSaveFormat
    {
        public bool isBoreholeLocked { get; set; }
        public string unlockReason { get; set; }
    }

    public class SegmentEditingBoreholeLockDataSaveFormat : MicroServiceBoreholeLockDataSaveFormat
    {
    }

    public class SpectralClassificationBoreholeLockDataSaveFormat : MicroServiceBoreholeLockDataSaveFormat
    {
        public bool isComplete { get; set; }
    }
}
