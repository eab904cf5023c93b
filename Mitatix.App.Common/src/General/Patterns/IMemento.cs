/*
 * A saved snapshot that can restore its state and compare itself with another.
 */
namespace Mitatix.App.Common.General.Patterns
{
    public interface IMemento
    {
        void Restore();
        bool Equals(IMemento memento);
    }
}
