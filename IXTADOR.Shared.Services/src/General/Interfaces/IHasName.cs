/*
 * Exposes a read-only Name for types that carry one.
 */
namespace IXTADOR.Shared.Services.General.Interfaces
{
    public interface IHasName
    {
        string Name { get; }
    }
}
