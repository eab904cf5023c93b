namespace Mitatix.App.Common.Interfaces.Components
{
    /// <summary>
    /// The state type that wizard steps (Step&lt;TState, TContext&gt;) run against.
    /// </summary>
    public interface IAppState
    {
    }
}
