/*
 * Describes one selectable graph type as a hover drop-down item: its display type, the
 * requirements that gate it, the settings it offers, its properties and an optional custom
 * builder. Title and Description are computed from the type on every read through GetName and
 * GetDescription, and ToString returns the title. Each settings, requirements and properties array
 * starts out empty, not null, so it can be enumerated until someone assigns null. Each setting
 * carries its own requirements, and each property model exposes a name and description taken from
 * its type.
 */
using IXTADOR.Shared.Services.Report;

using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class ReportGraphTypeModel : ICustomHoverDropDownItem
    {
        public ReportSettingModel[] AvailableReportSettings { get; set; } = new ReportSettingModel[0];

        public IReportRequirement[] Requirements { get; set; } = new IReportRequirement[0];

        public ReportPropertyModel[] Properties { get; set; } = new ReportPropertyModel[0];

        public ReportGraphTypeModel(ReportDisplayType type)
        {
            Type = type;
        }

        public ReportDisplayType Type { get; }

        public string Title => Type.GetName();

        public string Description => Type.GetDescription();

        public IGraphTypeBuilder CustomBuilder { get; set; }

        public override string ToString()
        {
            return this.Title;
        }
    }

    public class ReportSettingModel
    {
        public IReportRequirement[] Requirements { get; set; } = new IReportRequirement[0];

        public ReportSettingModel(ReportSettingType settingType)
        {
            Type = settingType;
        }

        public ReportSettingType Type { get; }
    }

    public class ReportPropertyModel
    {
        public ReportPropertyModel(ReportPropertyType propertyType)
        {
            Type = propertyType;
        }

        public ReportPropertyType Type { get; }

        public string Name => Type.GetName();

        public string Description => Type.GetDescription();
    }
}
