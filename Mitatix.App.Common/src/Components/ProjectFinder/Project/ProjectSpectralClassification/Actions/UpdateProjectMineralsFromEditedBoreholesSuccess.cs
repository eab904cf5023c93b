/*
 * Message carrying the editable used mineral group models produced by updating project minerals
 * from edited boreholes, exposed through overrides of the base success class's properties.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UpdateProjectMineralsFromEditedBoreholesSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralsFromEditedBoreholesSuccess";

        public override string ProjectId { get; }

        /// <summary>
        /// Holds the list reference passed to the constructor, not a copy, so later changes to that
        /// list show through this message.
        /// </summary>
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public UpdateProjectMineralsFromEditedBoreholesSuccess(
            string projectId,
            List<EditableUsedMineralGroupModel> editableUsedMineralGroups)
            : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = editableUsedMineralGroups;
        }
    }
}
