/*
 * Defines the abstract message bases for actions that reorder a project's editable used mineral
 * groups: a started, a success, a done and a failure message. Each carries the project id through
 * IProjectSpecific, and concrete subclasses pass their own message type string to the Message base
 * constructor.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public abstract class EditableUsedMineralGroupModelStarted : Message, IProjectSpecific
    {
        public abstract string ProjectId { get; }

        protected EditableUsedMineralGroupModelStarted(string messageType) : base(messageType)
        {
        }
    }

    public abstract class EditableUsedMineralGroupModelSuccess : Message, IProjectSpecific
    {
        public abstract string ProjectId { get; }
        /// <summary>
        /// Holds the reordered list that the success message hands on; the ordering actions shown
        /// put a new list here built with ToList, not the collection held in state.
        /// </summary>
        public abstract List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        protected EditableUsedMineralGroupModelSuccess(string messageType) : base(messageType)
        {
        }
    }

    public abstract class EditableUsedMineralGroupModelDone : Message, IProjectSpecific
    {
        public abstract string ProjectId { get; }

        protected EditableUsedMineralGroupModelDone(string messageType) : base(messageType)
        {
        }
    }

    public abstract class EditableUsedMineralGroupModelFailure : Message, IProjectSpecific
    {
        public abstract string ProjectId { get; }
        public abstract Exception Exception { get; }

        protected EditableUsedMineralGroupModelFailure(string messageType) : base(messageType)
        {
        }
    }
}
