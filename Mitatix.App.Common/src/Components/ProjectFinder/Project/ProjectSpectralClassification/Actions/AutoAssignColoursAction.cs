/*
 * Declares the three messages that report an automatic colour assignment for one project: a start
 * marker, a success carrying the resulting editable mineral group models, and a failure carrying
 * the caught exception. Each one passes its own Type string to its base class and exposes the
 * project id it was built with.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class AutoAssignColoursStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        /// <summary>
        /// This is given to the base constructor as the message's type tag, and each of the three
        /// messages uses its own string.
        /// </summary>
        public const string Type = "AutoAssignColoursStarted";
        public AutoAssignColoursStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public override string ProjectId { get; }
    }


    public class AutoAssignColoursSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "AutoAssignColoursSuccess";

        /// <summary>
        /// The property is get-only and is set from the constructor argument as is, so receivers
        /// share the same list the sender built.
        /// </summary>
        public override System.Collections.Generic.List<EditableUsedMineralGroupModel> MineralGroupModels
        {
            get;
        }

        public override string ProjectId { get; }

        public AutoAssignColoursSuccess(string projectId, System.Collections.Generic.List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class AutoAssignColoursFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "AutoAssignColoursFailure";

        public override string ProjectId { get; }
        public override System.Exception Exception { get; }

        public AutoAssignColoursFailure(string projectId, System.Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
