/*
 * Message raised when a borehole's report products have been fetched. It carries the products, the
 * borehole id for routing, and the time of the fetch.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class FetchBoreholeReportsSuccess : Message, IBoreholeSpecific {
        public const string Type = nameof(FetchBoreholeReportsSuccess);

        public string BoreholeId { get; }
        public DateTime AtTime { get; }
        public BoreholeReportProductModel Products { get; }

        /// <summary>
        /// The fetch time is passed in by the caller rather than read from the clock here, so the
        /// sender decides which moment is recorded as AtTime.
        /// </summary>
        public FetchBoreholeReportsSuccess(string boreholeId, BoreholeReportProductModel products, DateTime now)
            : base(Type) {
            Products = products;
            BoreholeId = boreholeId;
            AtTime = now;
        }
    }
}
