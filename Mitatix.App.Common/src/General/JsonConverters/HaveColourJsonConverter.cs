/*
 * Picks the concrete colour-carrying class to construct for a type discriminator read by the
 * polymorphic JSON converter base, covering minerals, mineral groups, display models and the plain
 * HaveColour type.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings.DisplayModels;

namespace Mitatix.App.Common.General.JsonConverters
{
    public class HaveColourJsonConverter : PolymorphicJsonObjectConverter<IPolymorphicColour>
    {
        protected override IPolymorphicColour Create(string objectType)
        {
            switch (objectType)
            {
                case "Mineral":
                    return new Mineral();
                case "MineralGroup":
                    return new MineralGroup();

                case "EditableUsedMineralGroupModel":
                    return new EditableUsedMineralGroupModel();
                case "DisplayLithology":
                    return new DisplayLithology();
                case "HaveColour":
                    return new HaveColour();
                case "DisplayMineral":
                    // The fully qualified name fixes which DisplayMineral is created: the one
                    // under the Mosaic spectral classification display models.
                    return new Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels.DisplayMineral();
                default:
                    // Any unmapped discriminator returns null rather than a fallback instance.
                    return null;
            }
        }
    }
}
