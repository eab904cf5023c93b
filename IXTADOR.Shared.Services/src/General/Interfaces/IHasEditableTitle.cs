/*
 * Extends IHasTitle so that Title can be both read and written.
 */
namespace IXTADOR.Shared.Services.General.Interfaces
{
    public interface IHasEditableTitle : IHasTitle
    {
        new string Title { get; set; }
    }
}
