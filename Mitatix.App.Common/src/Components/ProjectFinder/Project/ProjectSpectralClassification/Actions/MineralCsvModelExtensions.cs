/*
 * Maps one edited mineral group to a CSV row. The title becomes the mineral name, the number of
 * UsedBy entries becomes the number of uses, and each colour channel is written with ToString. For
 * example, a group used by three items gives NumberOfUses "3".
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public static class MineralCsvModelExtensions
    {
        public static MineralCsvModel ToCsvModel(this EditableUsedMineralGroupModel model)
        {
            return new MineralCsvModel
            {
                R = model.Colour.R.ToString(),
                G = model.Colour.G.ToString(),
                B = model.Colour.B.ToString(),
                Description = model.Description,
                MineralName = model.Title,
                NumberOfUses = model.UsedBy.Count.ToString()
            };
        }

    }
}
