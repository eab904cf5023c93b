/*
 * Runs the multi-step workflow that turns a three-band report wizard's result into boundary
 * reports across a project. It chains dispatched actions through their completion callbacks.
 * Execute first makes sure a report construction exists. It then either creates a boundary report
 * for the wizard's borehole before continuing, or goes straight to publishing. Publishing creates
 * a private collection as an external collection, or updates the construction of a non-private
 * one. Both routes end by generating boundary reports for the project from the collection and
 * calling Callback with null. An error at any step goes to Callback and stops the chain. Thirty
 * seconds after success, a one-shot timer refreshes the reports of whichever borehole is then
 * being viewed.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions
{
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
    using Mitatix.App.Common.Components.ReportManagement;
    using Mitatix.App.Common.Components.ReportManagement.Actions;
    using Mitatix.App.Common.Components.ReportManagement.Imports;
    using Mitatix.App.Common.Components.ReportManagement.Messages;
    using Mitatix.App.Common.Redux;
    using Messages;
    using MvvmCross.Platform;
    using MvvmCross.Plugins.File;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IXTADOR.Shared.Services.BoreholeMetadataService;
    using IXTADOR.Shared.Services.Files;
    using IXTADOR.Shared.Services.Report;

    public class ProcessCreateBoundaryReportsForProjectAction : AsyncAction<AppState>
    {
        public const string Type = "CreateBoundaryReportsForProjectAction";

        /// <summary>
        /// Keeps the one-shot refresh timer referenced until RefreshBoreholeReports disposes it.
        /// </summary>
        private Timer timer;

        public ProcessCreateBoundaryReportsForProjectAction(ThreeBandReportWizardContext result, IMvxFileStore fileStore, ReportConstruction construction, Action<Exception> callback)
            : base(Type)
        {
            this.Result = result;
            this.FileStore = fileStore;
            this.Construction = construction;
            this.Callback = callback;
        }

        public ThreeBandReportWizardContext Result { get; }

        public IMvxFileStore FileStore { get; }

        /// <summary>
        /// Settable so Execute can fill it in when the caller passed null.
        /// </summary>
        public ReportConstruction Construction { get; set; }

        public Action<Exception> Callback { get; }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // A derived construction is also stored on the collection, so later steps that read
            // the collection see the same construction.
            if (this.Construction == null)
            {
                this.Construction = this.Result.GetReportConstruction();
                this.Result.ExternalReportCollection.Construction = this.Construction;
            }

            // The two options are checked in this order; when neither is selected nothing is
            // dispatched and Callback is never called.
            if (this.Result.IsCreateIfNotExistSelected)
            {
                this.CreateBoundaryReportForBorehole(dispatch, getState, cancellationToken);
            }
            else if (this.Result.IsReplaceReportsSelected)
            {
                this.ShareOrUpdateReportConstruction(dispatch, getState, cancellationToken);
            }
        }

        private void CreateBoundaryReportForBorehole(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Passes the construction Execute has already settled, so the nested action does not
            // derive its own.
            dispatch(new CreateNewBoundaryReportAction(this.Result, this.FileStore, this.Construction, async (results, ex) =>
            {
                if (ex != null)
                {
                    this.Callback?.Invoke(ex);
                    return;
                }

                // Waits one second after the single report is done before moving on to publishing.
                await Task.Delay(1000);
                this.ShareOrUpdateReportConstruction(dispatch, getState, cancellationToken);
            }));
        }

        private void ShareOrUpdateReportConstruction(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Private collections go through creation and others through a construction update;
            // both paths continue to CreateBoundaryReportsForProject on success.
            if (this.Result.ExternalReportCollection.IsPrivate)
            {
                this.CreatePublicReport(dispatch, getState, cancellationToken);
            }
            else
            {
                this.UpdateReportConstruction(dispatch, getState, cancellationToken);
            }
        }

        private void UpdateReportConstruction(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var project = AppStateSelectors.GetProject(getState(), this.Result.ExternalReportCollection.ProjectId);

            var collection = this.Result.ExternalReportCollection;
            var clientId = project.ClientId;
            // A collection with no entry in the project's groups yields an empty sequence rather
            // than a failed lookup.
            var importedReports = project.ImportedReportsByGroup.ContainsKey(collection._id)
                ? project.ImportedReportsByGroup[collection._id]
                : Enumerable.Empty<ImportedReport>();

            dispatch(new UpdateExternalReportCollectionConstructionAction(clientId, collection, importedReports, ex =>
            {
                if (ex != null)
                {
                    this.Callback?.Invoke(ex);
                    return;
                }

                this.CreateBoundaryReportsForProject(dispatch, getState, cancellationToken);
            }));
        }

        private void CreatePublicReport(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var project = AppStateSelectors.GetProject(getState(), this.Result.ExternalReportCollection.ProjectId);

            var collection = this.Result.ExternalReportCollection;
            var externalReportCollection = this.Result.ExternalReportCollection;

            var clientId = project.ClientId;
            var importedReports = project.ImportedReportsByGroup.ContainsKey(collection._id)
                ? project.ImportedReportsByGroup[collection._id]
                : Enumerable.Empty<ImportedReport>();

            dispatch(new CreateExternalReportCollection(clientId, externalReportCollection, importedReports, (savedExternalReport, ex) =>
            {
                // This runs before the error check, so a returned collection is kept on Result
                // even when ex is also set. On success, the generation step reads the saved
                // collection from Result.
                if (savedExternalReport != null)
                {
                    this.Result.ExternalReportCollection = savedExternalReport;
                }

                if (ex != null)
                {
                    this.Callback?.Invoke(ex);
                    return;
                }

                this.CreateBoundaryReportsForProject(dispatch, getState, cancellationToken);
            }));
        }

        private void CreateBoundaryReportsForProject(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new GenerateProjectBoundaryReportsFromExternalReportCollectionAction(this.Result, this.Construction, ex =>
            {
                if (ex != null)
                {
                    this.Callback?.Invoke(ex);
                    return;
                }

                // Success is reported before the refresh is scheduled, so the caller is not held
                // up by the thirty-second wait.
                this.Callback?.Invoke(null);

                // A due time of 30000 ms with period -1 makes the timer fire once. The borehole id
                // is read from navigation state when the timer fires, not when it is scheduled.
                this.timer = new Timer(state =>
                {
                    this.RefreshBoreholeReports(getState().NavigationState.BoreholeId, dispatch, state);
                }, null, 30000, -1);
            }));
        }

        /// <summary>
        /// Declared async void, so every exception is caught inside; nothing outside could observe
        /// it.
        /// </summary>
        private async void RefreshBoreholeReports(string boreholeId, Action<Message> dispatch, object state)
        {
            try
            {
                // With no borehole in view nothing is fetched, but finally still disposes the
                // timer.
                if (string.IsNullOrWhiteSpace(boreholeId))
                {
                    return;
                }

                var reports = await Mvx.Resolve<IBoreholeProductReadModel>().GetReportsForBorehole(boreholeId);
                // The fetched reports are stamped with the local time they were received.
                dispatch(new FetchBoreholeReportsSuccess(boreholeId, reports, DateTime.Now));
            }
            catch (Exception)
            {
                // if this fails, we'll just wait until next time to request the reports.
            }
            finally
            {
                // Clearing the field after disposing releases the timer once its single run is
                // over.
                this.timer?.Dispose();
                this.timer = null;
            }
        }
    }
}
