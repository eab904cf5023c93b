/*
 * Message asking for the reports of one borehole in one project to be refreshed. Its properties
 * have public setters, so they can be changed after construction.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    class RefreshActiveBoreholeReportsMessage : Message {
        /// <summary>
        /// This Type string is a literal that differs from the class name, so any handler that
        /// matches on it must use this exact value.
        /// </summary>
        public const string Type = "RefreshActiveBoreholeReports";

        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }


        public RefreshActiveBoreholeReportsMessage(string projectId, string boreholeId) : base(Type) {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

    }
}
