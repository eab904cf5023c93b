namespace IXTADOR.Shared.Services.Locks.DataTransferObjects
{
    /// <summary>
    /// Project lock as returned by the service; the nullable fields may be absent from the reply.
    /// </summary>
    public class MicroServiceProjectLockData
    {
        public string ProjectId { get; set; }
        public bool IsProjectLocked { get; set; }
        public double? DateModified { get; set; }
        public string LockedBy { get; set; }
        public double? LockInaccessibleTime { get; set; }
        public string UnlockedBy { get; set; }
        public bool? IsMine { get; set; }
        /// <summary>
        /// This is the amount of time remianing until the lock automatically expires
        /// </summary>
        public double? AutomaticLockTime { get; set; }
    }
}
