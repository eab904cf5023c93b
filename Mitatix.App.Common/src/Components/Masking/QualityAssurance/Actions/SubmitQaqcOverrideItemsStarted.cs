/*
 * Message dispatched before any tray upload begins in a QA/QC override submission. It identifies
 * the project, borehole and editing state being submitted.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class SubmitQaqcOverrideItemsStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "SubmitQaqcOverrideItemsStarted";

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public NavigationState.EditingState EditingState { get; }

        /// <summary>
        /// Stamped with the local time at construction, so it records when the submission began.
        /// </summary>
        public DateTime Time { get; } = DateTime.Now;

        public SubmitQaqcOverrideItemsStarted(
            string projectId,
            string boreholeId,
            NavigationState.EditingState editingState)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            EditingState = editingState;
        }
    }
}
