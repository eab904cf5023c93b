/*
 * Gives a readable label for a SomLevel value, taken from the Description of the DisplayAttribute
 * on its enum field.
 */
namespace IXTADOR.Shared.Services.SpectralOperations
{
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;

    public static class SomLevelExtensions
    {
        public static string GetDescription(this SomLevel value)
        {
            // If no field matches the name, as with an undefined numeric value, or the field has
            // no DisplayAttribute, the enum name is returned.
            var attribute = value.GetType().GetTypeInfo().GetDeclaredField(value.ToString())?.GetCustomAttributes(typeof(DisplayAttribute), false).SingleOrDefault() as DisplayAttribute;
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
