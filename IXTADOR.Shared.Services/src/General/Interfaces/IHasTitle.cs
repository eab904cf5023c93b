/*
 * Exposes a read-only Title; IHasEditableTitle adds the setter.
 */
namespace IXTADOR.Shared.Services.General.Interfaces
{
    public interface IHasTitle
    {
        string Title { get; }
    }
}
