/*
 * Message dispatched once every tray upload of a QA/QC override submission has finished, carrying
 * one result per tray.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class SubmitQaqcOverrideItemsSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "SubmitQaqcOverrideItemsSuccess";

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public NavigationState.EditingState EditingState { get; }

        /// <summary>
        /// Each item has its own Exception, so a success message can still contain trays whose
        /// override failed. A null Exception marks a tray that succeeded.
        /// </summary>
        public IEnumerable<TrayQaqcSubmitResult> Items { get; }

        public DateTime Time { get; } = DateTime.Now;

        public SubmitQaqcOverrideItemsSuccess(
            string projectId,
            string boreholeId,
            NavigationState.EditingState editingState,
            IEnumerable<TrayQaqcSubmitResult> items
        )
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            EditingState = editingState;
            Items = items;
        }
    }
}
