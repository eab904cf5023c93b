/*
 * Message dispatched by SaveProjectUsedMineralGroups.Run when the writer reports a change. It
 * carries the project id plus the group list and modified date taken from the write result.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectUsedMineralGroupsSuccess : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectUsedMineralGroupsSuccess";

        public string ProjectId { get; }
        public DateTime? ModifiedDate { get; }
        /// <summary>
        /// Holds the list from the write result as passed in; the property type allows null.
        /// </summary>
        public List<ProjectMineralGroup>? ProjectMineralGroups { get; }

        public SaveProjectUsedMineralGroupsSuccess(string projectId, List<ProjectMineralGroup> projectMineralGroups, DateTime? modifiedDate) : base(Type)
        {
            ProjectId = projectId;
            ProjectMineralGroups = projectMineralGroups;
            ModifiedDate = modifiedDate;
        }
    }
}
