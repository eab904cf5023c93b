/*
 * Returns lock handles: a box masking lock, the borehole segment-editing and
 * spectral-classification locks, project spectral classification lock data, and a project mineral
 * lock.
 */
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public interface ILockRetriever
    {
        Task<IBoxLock> GetMaskingLock(string boxId);

        /// <summary>
        /// Each borehole lock pairs its read type with a matching save format.
        /// </summary>
        Task<IBoreholeLock<ISegmentEditingLockData, SegmentEditingBoreholeLockDataSaveFormat>> GetSegmentEditingLock(
            string projectId, string boreholeId);

        Task<IBoreholeLock<ISpectralClassificationLockData, SpectralClassificationBoreholeLockDataSaveFormat>>
            GetSpectralClassificationLock(string projectId, string boreholeId);

        Task<IBoreholeLocksForProject<ISpectralClassificationLockData>> GetSpectralClassificationProjectLockData(string projectId);

        Task<IProjectLock<IProjectMineralLockData, ProjectMineralLockDataSaveFormat>> GetProjectMineralLock(string projectId);
    }
}
