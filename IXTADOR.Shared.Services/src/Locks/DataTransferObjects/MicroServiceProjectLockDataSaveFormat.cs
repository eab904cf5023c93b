/*
 * These are request bodies for locking or unlocking a project. The mineral variant adds a
 * completion flag, and the lowercase names serialize as written.
 */
namespace IXTADOR.Shared.Services.Locks.DataTransferObjects
{
    public class MicroServiceProjectLockDataSaveFormat : IMicroServiceProjectLockDataSaveFormat
    {
        public bool isProjectLocked { get; set; }
        public string unlockReason { get; set; }
    }

    public class ProjectMineralLockDataSaveFormat : MicroServiceProjectLockDataSaveFormat
    {
        public bool isComplete { get; set; }
    }
}
