/*
 * Message raised when the user edits a mineral group in one project and borehole. It carries the
 * edited legend entry.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class UserChangedMineralGroup : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "UserChangedMineralGroup";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// The constructor's editableMineralLegendItem argument is exposed under this name, stored
        /// as the reference passed in.
        /// </summary>
        public EditableMineralClassMappingDisplay MineralClassification { get; }

        /// <summary>
        /// isVisible has no counterpart here; all three arguments are required and are stored as
        /// given, with no null checks.
        /// </summary>
        public UserChangedMineralGroup(string projectId, string boreholeId, EditableMineralClassMappingDisplay editableMineralLegendItem)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            MineralClassification = editableMineralLegendItem;
        }
    }
}
