namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// Marks a message after which PersistanceMiddleware saves the state to disk.
    /// </summary>
    public interface IPersistenceTrigger
    {
    }
}
