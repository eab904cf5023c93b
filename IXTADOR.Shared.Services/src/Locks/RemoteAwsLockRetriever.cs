/*
 * Builds lock objects for boxes, borehole segment editing, spectral classification and project
 * minerals. Each method resolves a URL from the given ids through LockUrlResolver and passes it,
 * with the shared microService, to the matching lock class. The nested private data classes are
 * the concrete type arguments for those generic lock classes, while callers see only their
 * interfaces; these classes turn unix time values into dates. None of the async methods awaits
 * anything, so each one completes synchronously.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;

namespace IXTADOR.Shared.Services.Locks
{
    /// <summary>
    /// Used to get lock data associated with a resource from a remote lock service.
    /// </summary>
    public class RemoteAwsLockRetriever : ILockRetriever
    {
        private readonly IMicroServiceRequestInterface microService;

        public RemoteAwsLockRetriever(IMicroServiceRequestInterface microService)
        {
            this.microService = microService;
        }

        #region Masking Locks

        /// <summary>
        /// Each call creates a new BoxLock with its own empty cache, so no request is made until
        /// GetLockData is called on it.
        /// </summary>
        public async Task<IBoxLock> GetMaskingLock(string boxId)
        {
            return new BoxLock(boxId, microService);
        }

        #endregion

        #region SegmentEditing Locks

        private class SegmentEditingLockData : MicroServiceBoreholeLockData, ISegmentEditingLockData
        {
            public SegmentEditingLockData() : base()
            {
                LockRequestTime = DateTime.UtcNow;
            }

            public DateTime LockRequestTime { get; }
            /// <summary>
            /// The null-conditional conversions return null when the service sends no value, rather
            /// than converting it.
            /// </summary>
            public DateTime? UnlockableTime => LockInaccessibleTime?.DateFromUnixValue();

            public DateTime? AutoLockTime => AutomaticLockTime?.DateFromUnixValue();

            public string _id { get; set; }
        }

        public async Task<IBoreholeLock<ISegmentEditingLockData,
            SegmentEditingBoreholeLockDataSaveFormat>> GetSegmentEditingLock(string projectId, string boreholeId)
        {
            var lockUrl = LockUrlResolver.GetSegmentLockUrl(projectId, boreholeId);
            return BoreholeLock<SegmentEditingLockData, ISegmentEditingLockData,
                SegmentEditingBoreholeLockDataSaveFormat>.GetLock(lockUrl, microService);
        }

        #endregion

        #region SpectralClassification Locks

        /// <summary>
        /// Inherits the segment editing date conversions and adds only the IsComplete flag.
        /// </summary>
        private class SpectralClassificationLockData : SegmentEditingLockData, ISpectralClassificationLockData
        {
            public bool IsComplete { get; set; }
        }

        public async Task<IBoreholeLock<ISpectralClassificationLockData,
            SpectralClassificationBoreholeLockDataSaveFormat>> GetSpectralClassificationLock(string projectId, string boreholeId)
        {
            var lockUrl = LockUrlResolver.GetSpectralClassificationLockUrl(projectId, boreholeId);
            return BoreholeLock<SpectralClassificationLockData, ISpectralClassificationLockData,
                SpectralClassificationBoreholeLockDataSaveFormat>.GetLock(lockUrl, microService);
        }

        #endregion

        #region SpectralClassification batch

        /// <summary>
        /// Uses a project-level URL, so no borehole id is involved; the data type is the same one
        /// used for single borehole locks.
        /// </summary>
        public async Task<IBoreholeLocksForProject<ISpectralClassificationLockData>> GetSpectralClassificationProjectLockData(string projectId)
        {

            var lockUrl = LockUrlResolver.GetProjectSpectralClassificationLocksUrl(projectId);
            return BoreholeLocksForProject<SpectralClassificationLockData, ISpectralClassificationLockData>.GetLock(lockUrl, microService);
        }

        #endregion

        #region ProjectMineral Lock

        /// <summary>
        /// Project-level counterpart of the segment editing data, built on
        /// MicroServiceProjectLockData, which adds IsComplete and LastModified.
        /// </summary>
        private class ProjectMineralLockData : MicroServiceProjectLockData, IProjectMineralLockData
        {
            public bool IsComplete { get; set; }

            public string _id { get; set; }

            public ProjectMineralLockData() : base()
            {
                LockRequestTime = DateTime.UtcNow;
            }

            public DateTime LockRequestTime { get; }
            public DateTime? UnlockableTime => LockInaccessibleTime?.DateFromUnixValue();

            public DateTime? AutoLockTime => AutomaticLockTime?.DateFromUnixValue();

            /// <summary>
            /// Uses the same null handling as the unlockable and automatic lock times, applied here
            /// to the modification date.
            /// </summary>
            public DateTime? LastModified => DateModified?.DateFromUnixValue();
        }

        public async Task<IProjectLock<IProjectMineralLockData, ProjectMineralLockDataSaveFormat>> GetProjectMineralLock(string projectId)
        {
            var lockUrl = LockUrlResolver.GetProjectMineralLocksUrl(projectId);
            // Unlike the borehole methods, only a project id goes into the URL.
            return ProjectLock<ProjectMineralLockData, IProjectMineralLockData, ProjectMineralLockDataSaveFormat>.GetLock(lockUrl, microService);
        }

        #endregion
    }
}
