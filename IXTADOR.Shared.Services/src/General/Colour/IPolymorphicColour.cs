using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.General.Colour
{
    /// <summary>
    /// A colour whose concrete class is named by its ObjectType, so it can be stored as JSON and
    /// read back as that class.
    /// </summary>
    public interface IPolymorphicColour : IHaveColour, IPolymorphicJsonObject
    {
    }
}
