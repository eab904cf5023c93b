/*
 * Geographic area levels from broadest to narrowest; Continent is zero, so it is also the default
 * value.
 */
namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public enum AreaType
    {
        Continent = 0,
        Country = 1,
        Region = 2,
    }
}
