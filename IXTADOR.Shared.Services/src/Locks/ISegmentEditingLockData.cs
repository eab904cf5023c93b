namespace IXTADOR.Shared.Services.Locks
{
    /// <summary>
    /// Borehole lock data of segment editing; it adds nothing to the borehole lock data.
    /// </summary>
    public interface ISegmentEditingLockData : IBoreholeLockData, IBoreholeUnlockedData, IBoreholeLockedData
    {
    }
}
