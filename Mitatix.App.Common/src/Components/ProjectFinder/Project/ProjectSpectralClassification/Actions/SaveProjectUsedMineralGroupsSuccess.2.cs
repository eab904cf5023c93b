/*
 * Carries the result of a successful save of a project's used mineral groups. The Type constant is
 * passed to the Message base, and the project id, saved groups and modification timestamp are
 * get-only properties set once in the constructor.
 */
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectUsedMineralGroupsSuccess : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectUsedMineralGroupsSuccess";

        public List<ProjectMineralGroup> MineralGroups { get; }

        public string ProjectId { get; }

        public DateTime ModifiedDate { get; }

        public SaveProjectUsedMineralGroupsSuccess(string projectId, List<ProjectMineralGroup> projectMineralGroups, DateTime modifiedDate) : base(Type)
        {
            ProjectId = projectId;
            // Only the reference is stored, so later changes the caller makes to the list show
            // through this message.
            MineralGroups = projectMineralGroups;
            ModifiedDate = modifiedDate;
        }
    }
}
