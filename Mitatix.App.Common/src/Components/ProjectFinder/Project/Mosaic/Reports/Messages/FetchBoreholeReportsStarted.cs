/*
 * Message raised when fetching a borehole's reports begins. It carries only the borehole id, and
 * IBoreholeSpecific routes it to that borehole.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class FetchBoreholeReportsStarted : Message, IBoreholeSpecific {
        public const string Type = nameof(FetchBoreholeReportsStarted);

        public string BoreholeId { get; }

        public FetchBoreholeReportsStarted(string boreholeId) : base(Type) {
            BoreholeId = boreholeId;
        }
    }
}
