/*
 * Message dispatched when a QA/QC override submission fails outside the per-tray uploads. It
 * carries the project, borehole and editing state it applied to, plus the caught exception. Its
 * borehole- and project-specific interfaces expose those ids to handlers.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class SubmitQaqcOverrideItemsFailed : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "SubmitQaqcOverrideItemsFailed";

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public NavigationState.EditingState EditingState { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Set to the local time when the message is constructed.
        /// </summary>
        public DateTime Time { get; } = DateTime.Now;

        public SubmitQaqcOverrideItemsFailed(
            string projectId,
            string boreholeId,
            NavigationState.EditingState editingState,
            Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            EditingState = editingState;
            Exception = exception;
        }
    }
}
