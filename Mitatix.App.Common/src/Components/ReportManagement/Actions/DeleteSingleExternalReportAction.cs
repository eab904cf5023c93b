/*
 * Removes one borehole's report from an external report collection. A private collection is
 * handled only in local state: the matching imported report is deleted, and the whole collection
 * is deleted as well when that report was its last one. A shared collection with more than one
 * borehole has the report deleted through the metadata service; a deleted message is dispatched,
 * and the reports for the currently navigated borehole are refetched. Every outcome, including a
 * refusal or a caught exception, is reported only through the optional callback.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteSingleExternalReportAction : AsyncAction<AppState>
    {
        public const string Type = "DeleteSingleExternalReportAction";
        private readonly string _boreholeId;
        private readonly ExternalReportCollection _externalReportCollection;
        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
        private readonly IBoreholeProductReadModel _boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
        private readonly IMvxFileStore _fileStore = Mvx.Resolve<IMvxFileStore>();

        /// <summary>
        /// Gets null on success, including the private case where no matching report was found, and
        /// an exception otherwise.
        /// </summary>
        private readonly Action<Exception> _callback;

        public DeleteSingleExternalReportAction(ExternalReportCollection externalReportCollection, string boreholeId, Action<Exception> callback = null) : base(Type)
        {
            _externalReportCollection = externalReportCollection;
            _boreholeId = boreholeId;
            _callback = callback;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                if (_externalReportCollection.IsPrivate)
                {
                    //This is an external report group that exists only on this user's system. To delete 
                    //an external report, we just delete the associated local file.
                    var importedReportsByGroup =
                        AppStateSelectors.GetProject(getState(), _externalReportCollection.ProjectId).ImportedReportsByGroup;
                    // When the group is missing or holds no report for this borehole, nothing is
                    // dispatched, but the callback still gets null.
                    if (importedReportsByGroup.ContainsKey(_externalReportCollection._id))
                    {
                        var reports = importedReportsByGroup[_externalReportCollection._id];
                        // Only the first report for this borehole is deleted if several match.
                        var matchingReport = reports.FirstOrDefault(x => x.BoreholeId == _boreholeId);
                        if (matchingReport != null)
                        {
                            dispatch(new DeleteImportedReport(matchingReport, _fileStore));
                            // The list was read before the delete was dispatched. Example: a group
                            // holding two reports keeps its collection, while a group holding only
                            // this borehole's report is removed as a whole.
                            if (reports.Count <= 1)
                            {
                                //remove the whole grouped report
                                dispatch(new DeleteExternalReportCollection(_externalReportCollection));
                            }
                        }
                    }
                    _callback?.Invoke(null);
                    return;
                }
                // BoreholeStatus has one entry per borehole in the shared group; with one or none,
                // the service is not called and no message is dispatched.
                if (_externalReportCollection.BoreholeStatus.Count <= 1)
                {
                    _callback?.Invoke(
                        new Exception("Cannot delete the last report in a group."));
                    return;
                }
                //This is a group that is shared with other users on the system, not just this particular user. We delete just the
                //report of this borehole from the group.
                await _boreholeMetadataService.DeleteExternalReport(_externalReportCollection, _boreholeId);
                // Dispatched only after the service delete has completed without throwing.
                dispatch(new SingleExternalReportDeletedMessage(_externalReportCollection, _boreholeId));
                // The refetch targets the borehole in the navigation state, not _boreholeId.
                await RefreshBoreholeReports(getState().NavigationState.BoreholeId, dispatch);

                _callback?.Invoke(null);
            }
            catch (Exception exception)
            {
                _callback?.Invoke(exception);
            }
        }

        /// <summary>
        /// Skips the refetch when boreholeId is null or blank, and swallows any fetch failure, so a
        /// completed deletion still reports success to the callback.
        /// </summary>
        private async Task RefreshBoreholeReports(String boreholeId, Action<Message> dispatch)
        {
            if (string.IsNullOrWhiteSpace(boreholeId))
            {
                return;
            }
            try
            {
                BoreholeReportProductModel reports = await _boreholeProductReadModel.GetReportsForBorehole(boreholeId);
                // The fetch time is stamped in local time.
                dispatch(new FetchBoreholeReportsSuccess(boreholeId, reports, DateTime.Now));
            }
            catch
            {
            }
        }
    }
}
