using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    /// <summary>
    /// Reports that discarding local edits has begun for one project, named by ProjectId.
    /// </summary>
    public class DiscardLocalProjectSpectralClassificationStarted : EditableUsedMineralGroupModelStarted,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        /// <summary>
        /// The message type string comes from nameof, so renaming this class changes the value
        /// passed to the base constructor and seen by anything that matches messages on it.
        /// </summary>
        public const string Type = nameof(DiscardLocalProjectSpectralClassificationStarted);

        public DiscardLocalProjectSpectralClassificationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class DiscardLocalProjectSpectralClassificationSuccess : EditableUsedMineralGroupModelSuccess,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        public const string Type = nameof(DiscardLocalProjectSpectralClassificationSuccess);

        /// <summary>
        /// Holds the list reference as passed, with no copy or null check, so later changes by the
        /// sender show through this message.
        /// </summary>
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public DiscardLocalProjectSpectralClassificationSuccess(string projectId,
            List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class DiscardLocalProjectSpectralClassificationFailure : EditableUsedMineralGroupModelFailure,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        public const string Type = nameof(DiscardLocalProjectSpectralClassificationFailure);

        /// <summary>
        /// Stored without a null check; a failure built with null carries no error.
        /// </summary>
        public override Exception Exception { get; }

        public DiscardLocalProjectSpectralClassificationFailure(string projectId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
