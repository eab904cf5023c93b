/*
 * Chooses which core log item class to create when the polymorphic JSON converter base reads a
 * type discriminator, mapping three names to concrete types.
 */
using Mitatix.App.Common.Components.ReportManagement.Imports;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;

namespace Mitatix.App.Common.General.JsonConverters
{
    public class CoreLogItemJsonConverter : PolymorphicJsonObjectConverter<ICoreLogItem>
    {
        protected override ICoreLogItem Create(string objectType)
        {
            switch (objectType)
            {
                case "RockType":
                    return new RockType();
                case "CoreLogItemDTO":
                    return new CoreLogItemDTO();
                case "EditableRockType":
                    return new EditableRockType();
                default:
                    // Unrecognised names return null instead of a default item.
                    return null;
            }
        }
    }
}
