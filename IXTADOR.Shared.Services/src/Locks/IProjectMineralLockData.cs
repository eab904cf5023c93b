/*
 * Project lock data with an added completion flag.
 */
namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectMineralLockData : IProjectLockData, IProjectUnlockedData, IProjectLockedData
    {
        bool IsComplete { get; }
    }
}
