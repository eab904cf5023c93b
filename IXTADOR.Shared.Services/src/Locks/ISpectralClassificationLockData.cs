/*
 * Borehole lock data for spectral classification, with an added completion flag.
 */
namespace IXTADOR.Shared.Services.Locks
{
    public interface ISpectralClassificationLockData : IBoreholeLockData, IBoreholeUnlockedData, IBoreholeLockedData
    {
        bool IsComplete { get; }
    }
}
