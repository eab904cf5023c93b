/*
 * Message reporting that updating project minerals from edited boreholes failed; it overrides the
 * base class's ProjectId and Exception with values set once in the constructor.
 */
using System;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UpdateProjectMineralsFromEditedBoreholesFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralsFromEditedBoreholesFailure";

        public UpdateProjectMineralsFromEditedBoreholesFailure(
            string projectId,
            Exception exception
        ) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        /// <summary>
        /// Getter-only, so both values are fixed once the message is built.
        /// </summary>
        public override string ProjectId { get; }
        public override Exception Exception { get; } 
    }
}
