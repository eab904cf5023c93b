namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// Marks a message after which PersistanceMiddleware deletes the saved state.
    /// </summary>
    public interface IPersistenceClear
    {
    }
}
