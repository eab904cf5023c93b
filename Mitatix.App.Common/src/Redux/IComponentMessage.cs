namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// Marks a message that AppState.Reduce hands only to ComponentState.
    /// </summary>
    public interface IComponentMessage
    {
    }
}
