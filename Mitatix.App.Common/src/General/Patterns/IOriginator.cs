/*
 * Creates snapshots of its state when allowed, and compares itself with a snapshot.
 */
namespace Mitatix.App.Common.General.Patterns
{
    public interface IOriginator
    {
        bool CanCreateSnapshot { get; }
        IMemento CreateSnapshot();
        bool CompareEquals(IMemento memento);
    }
}
