/*
 * Message asking for the settings panel of one borehole item to be opened. It carries project and
 * borehole ids for routing and the item that the settings apply to.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    class ShowReportSettingsMessage : Message, IBoreholeSpecific, IProjectSpecific {
        public const string Type = nameof(ShowReportSettingsMessage);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public IBoreholeItem ViewModel { get; }

        public ShowReportSettingsMessage(string projectId, string boreholeId, IBoreholeItem viewModel) : base(Type) {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ViewModel = viewModel;
        }
    }
}
