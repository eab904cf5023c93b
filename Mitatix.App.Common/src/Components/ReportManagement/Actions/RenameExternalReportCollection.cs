/*
 * Renames an external report collection by building a copy with the new display name and
 * publishing it through ExternalReportCollectionRenamedMessage. A private collection changes only
 * in app state. Any other collection is first renamed through the borehole metadata service, and
 * then the open borehole's report list is fetched again. The optional callback gets null on
 * success or the caught exception; no failure message is dispatched.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using MvvmCross.Platform;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Files;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class RenameExternalReportCollection : AsyncAction<AppState>
    {
        public const string Type = "RenameExternalReportCollection";

        public ExternalReportCollection ExternalReportCollection { get; }
        public IEnumerable<ImportedReport> ImportedReports { get; }
        public string ClientId { get; }
        private readonly string _newName;
        private readonly Action<Exception> _callback;

        private readonly IBoreholeProductReadModel _boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();

        public RenameExternalReportCollection(
            ExternalReportCollection externalReportCollection,
            string newName,
            Action<Exception> callback = null)
            : base(Type)
        {
            ExternalReportCollection = externalReportCollection;
            _newName = newName;
            _callback = callback;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            try
            {
                // A new object with only these fields set is sent and dispatched; the collection
                // passed in is not modified.
                var externalReportCollection = new ExternalReportCollection
                {
                    _id = ExternalReportCollection._id,
                    ProjectId = ExternalReportCollection.ProjectId,
                    ReportType = ExternalReportCollection.ReportType,
                    BoreholeStatus = ExternalReportCollection.BoreholeStatus,
                    DateModified = ExternalReportCollection.DateModified,
                    FileTypeId = ExternalReportCollection.FileTypeId,
                    Status = ExternalReportCollection.Status,
                    DisplayName = _newName
                };

                // IsPrivate is read from the copy; a private collection skips both the service
                // call and the refresh.
                if (externalReportCollection.IsPrivate)
                {
                    dispatch(new ExternalReportCollectionRenamedMessage(externalReportCollection));

                    _callback?.Invoke(null);
                    return;
                }

                // Awaited before dispatching, so state shows the new name only after the service
                // accepts it; if this throws, the message and the refresh are skipped.
                await _boreholeMetadataService.RenameExternalReport(externalReportCollection);
                dispatch(new ExternalReportCollectionRenamedMessage(externalReportCollection));

                // The refresh targets the borehole open in navigation at this moment, not one
                // taken from the collection.
                var boreholeId = getState().NavigationState.BoreholeId;
                await RefreshBoreholeReports(boreholeId, dispatch);

                _callback?.Invoke(null);
            }
            catch (Exception ex)
            {
                _callback?.Invoke(ex);
            }
        }

        private async Task RefreshBoreholeReports(string boreholeId, Action<Message> dispatch)
        {
            // When no borehole is open, the refresh is skipped.
            if (string.IsNullOrWhiteSpace(boreholeId)) { return; }

            try
            {
                var data = await _boreholeProductReadModel.GetReportsForBorehole(boreholeId);
                dispatch(new FetchBoreholeReportsSuccess(boreholeId, data, DateTime.Now));
            }
            catch (Exception) { }
        }
    }
}
