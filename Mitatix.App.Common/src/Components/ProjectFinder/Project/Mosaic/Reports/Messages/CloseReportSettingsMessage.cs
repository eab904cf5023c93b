/*
 * Message asking for the settings panel of one borehole item to be closed. It carries both a
 * project id and a borehole id, so it can be routed as either project-specific or
 * borehole-specific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    class CloseReportSettingsMessage : Message, IBoreholeSpecific, IProjectSpecific {
        public const string Type = nameof(CloseReportSettingsMessage);
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public IBoreholeItem ViewModel { get; }

        /// <summary>
        /// The baseReport argument is stored as ViewModel, which is the same item type that
        /// ShowReportSettingsMessage carries.
        /// </summary>
        public CloseReportSettingsMessage(string projectId, string boreholeId, IBoreholeItem baseReport) : base(Type) {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ViewModel = baseReport;
        }
    }
}
