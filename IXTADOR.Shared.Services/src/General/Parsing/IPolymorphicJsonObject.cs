/*
 * Exposes a settable ObjectType string on JSON-mapped objects; ICoreLogItem extends it.
 */
namespace IXTADOR.Shared.Services.General.Parsing
{
    public interface IPolymorphicJsonObject
    {
        string ObjectType { get; set; }
    }
}
