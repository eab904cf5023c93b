/*
 * Defines two asynchronous actions on external report collections and the message that one of them
 * dispatches. Uploading writes each borehole's report text to a temporary file, puts it to the
 * file-management endpoint, adds the borehole to the collection's metadata and dispatches one
 * message per borehole. Unsharing finds each listed borehole's current report, saves it as a local
 * CSV, deletes the collection remotely, clears its FileTypeId and refreshes the reports of the
 * borehole now in navigation. Both report the outcome through an optional callback, which gets
 * null on success or the caught exception, instead of throwing.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    /// <summary>
    /// Each BoreholeData entry maps a borehole id (Key) to file content (Value). Entries are
    /// handled one at a time, and the first failure ends the loop. Boreholes before it stay
    /// uploaded, registered and dispatched.
    /// </summary>
    public class UploadAdditionalReportsToCollection : AsyncAction<AppState>
    {
        public const string Type = nameof(UploadAdditionalReportsToCollection);

        public ExternalReportCollection ExternalReportCollection { get; }
        public IDictionary<string, string> BoreholeData { get; }
        public string ClientId { get; }

        /// <summary>
        /// Invoked once per Execute: with null after every entry succeeds, or with the first
        /// exception thrown.
        /// </summary>
        private readonly Action<Exception> _callback;

        /// <summary>
        /// These services are resolved from the MvvmCross container when the action is constructed,
        /// so they must be registered before any instance is created.
        /// </summary>
        private readonly IBoreholeProductReadModel _boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
        private readonly IXTADOR.Shared.Services.IMicroServiceOfferInterface _fileOfferer = Mvx.Resolve<IXTADOR.Shared.Services.IMicroServiceOfferInterface>();
        private readonly IMvxFileStore _fileStore = Mvx.Resolve<IMvxFileStore>();

        public UploadAdditionalReportsToCollection(string clientId, ExternalReportCollection externalReportCollection, IDictionary<string, string> boreholeData, Action<Exception> callback = null) : base(Type)
        {
            ClientId = clientId;
            ExternalReportCollection = externalReportCollection;
            BoreholeData = boreholeData;
            _callback = callback;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                foreach (var boreholeFile in BoreholeData)
                {
                    // A new GUID for each entry keeps temporary file names apart across entries
                    // and across concurrent uploads.
                    var fileGuid = Guid.NewGuid().ToString();
                    _fileStore.EnsureFolderExists("Mitatix/TempData/");
                    var tempFilePath = $"Mitatix/TempData/{fileGuid}";
                    _fileStore.WriteFile(tempFilePath, boreholeFile.Value);

                    // The path embeds the project, client, borehole key and the collection's
                    // FileTypeId. The sensor and interval segments are fixed.
                    var fileApiPath = $"/filemanagement/v1/boreholereport/project/{ExternalReportCollection.ProjectId}/client/{ClientId}/borehole/{boreholeFile.Key}/sensor/11/product/{ExternalReportCollection.FileTypeId}/interval/1";
                    var file = new FileOnDisk(_fileStore, tempFilePath);
                    // The put runs with CancellationToken.None, so the cancellationToken passed to
                    // Execute does not stop it. The metadata sends the report type's integer enum
                    // value as a string.
                    var response = 
                        await _fileOfferer.PutFile(
                            ExternalReportCollection.DisplayName, 
                            fileApiPath,
                            file,
                            CancellationToken.None,
                            new Dictionary<string, string>
                            {
                                { "reportTypeId", ((int)ExternalReportCollection.ReportType).ToString() },
                                { "reportName", ExternalReportCollection.DisplayName }
                            }, null);
                    // A non-success status throws here. That borehole is then neither registered
                    // nor dispatched, and the catch hands the exception to the callback.
                    response.EnsureSuccessStatusCode();

                    // Registers only the current borehole, so there is one metadata call per
                    // entry.
                    await _boreholeMetadataService.AddBoreholeReport(ExternalReportCollection, new List<string> { boreholeFile.Key });

                    // Dispatched only after both the put and the registration succeed.
                    dispatch(new AdditionalExternalReportUploadedToCollection(ExternalReportCollection, boreholeFile.Key));

                    // The delete runs only on success; on any exception above, the temporary file
                    // stays in Mitatix/TempData/.
                    _fileStore.DeleteFile(tempFilePath);
                }

                _callback?.Invoke(null);
            }
            catch (Exception ex)
            {
                _callback?.Invoke(ex);
            }
        }
    }

    /// <summary>
    /// Names one borehole that was added to a collection. ProjectId is read through the collection
    /// on each access, so it follows any later change to the collection's ProjectId.
    /// </summary>
    public class AdditionalExternalReportUploadedToCollection: Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(AdditionalExternalReportUploadedToCollection);

        public string ProjectId => ExternalReportCollection.ProjectId;
        public string BoreholeId { get; }
        public ExternalReportCollection ExternalReportCollection { get; }

        public AdditionalExternalReportUploadedToCollection(ExternalReportCollection externalReportCollection, string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
            ExternalReportCollection = externalReportCollection;
        }
    }

    /// <summary>
    /// Turns a shared collection back into local imported reports, one CSV per borehole listed in
    /// BoreholeStatus, and then removes the collection remotely.
    /// </summary>
    public class UnshareExternalReportCollection : AsyncAction<AppState>
    {
        public const string Type = nameof(UnshareExternalReportCollection);

        private readonly ExternalReportCollection _externalReportCollection;
        private readonly Action<Exception> _callback;

        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
        private readonly IBoreholeProductReadModel _boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
        private readonly ICsvReportRetriever _csvReportRetriever = Mvx.Resolve<ICsvReportRetriever>();
        private readonly IMvxFileStore _fileStore = Mvx.Resolve<IMvxFileStore>();

        public UnshareExternalReportCollection(ExternalReportCollection externalReportCollection, Action<Exception> callback = null) : base(Type)
        {
            _externalReportCollection = externalReportCollection;
            _callback = callback;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // A project missing from app state throws, and the exception reaches the callback.
                var projectState = AppStateSelectors.GetProject(getState(), _externalReportCollection.ProjectId);

                if (projectState == null)
                    throw new Exception($"Project {_externalReportCollection.ProjectId} not found, please restart the application.");

                var reportsToImport = new List<ImportedReport>();
                // A missing borehole, or one without a matching report, throws and stops the loop.
                // CSVs written and AddImportedReport messages dispatched for earlier boreholes
                // remain, and the remote collection is not deleted.
                foreach (var boreholeId in _externalReportCollection.BoreholeStatus.Keys)
                {
                    if (!projectState.Boreholes.ContainsKey(boreholeId))
                        throw new Exception($"Borehole {boreholeId} not found, please restart the application.");

                    var borehole = projectState.Boreholes[boreholeId];
                    // Categories cached on the borehole state are used when there is at least one.
                    // Otherwise they are fetched from the read model.
                    var categories = borehole.Reports?.Categories;
                    // get categories
                    if (borehole.Reports == null || borehole.Reports.Categories == null || !borehole.Reports.Categories.Any())
                    {
                        var productResponse = await _boreholeProductReadModel.GetReportsForBorehole(boreholeId);
                        categories = productResponse.ReportCategories;
                    }

                    // Null means no file group matched the collection's sensor and file type.
                    var reportToImport = GetReportModel(categories);
                    if (reportToImport == null)
                        throw new Exception("Some reports are still processing, please wait for the processing to complete before continuing.");

                    var reportCsv = await _csvReportRetriever.ForBoreholeToBeExported(reportToImport.AsFileKey, borehole.Name);
                    // Path is not set by GetImportedReport, so the value used for writing comes
                    // from ImportedReport itself.
                    var reportModel = GetImportedReport(boreholeId);

                    _fileStore.EnsureFolderExists("Mitatix/ImportedReports/");
                    _fileStore.WriteFile(reportModel.Path, reportCsv);

                    reportsToImport.Add(reportModel);
                    dispatch(new AddImportedReport(reportModel));
                }

                // The remote delete runs only after every borehole has been imported locally.
                await _boreholeMetadataService.DeleteExternalReportCollection(_externalReportCollection);

                //Clear filetypeId to indicate that this collection is not shared
                _externalReportCollection.FileTypeId = null;

                // Dispatched with FileTypeId already null, together with every report imported in
                // this run.
                dispatch(new AddReportsToExternalReportCollection(_externalReportCollection, reportsToImport));
                // Refreshes the borehole currently in navigation, which need not belong to this
                // collection. Failures there are swallowed and never reach the callback.
                await RefreshBoreholeReports(getState().NavigationState.BoreholeId, dispatch);

                _callback?.Invoke(null);
            }
            catch (Exception ex)
            {
                _callback?.Invoke(ex);
            }
        }

        /// <summary>
        /// Returns without fetching when the id is null, empty or whitespace. On success it
        /// dispatches the fetched reports stamped with local time, and any exception is discarded.
        /// </summary>
        private async Task RefreshBoreholeReports(string boreholeId, Action<Message> dispatch)
        {
            if (string.IsNullOrWhiteSpace(boreholeId))
                return;

            try
            {
                var response = await _boreholeProductReadModel.GetReportsForBorehole(boreholeId);
                dispatch(
                    new FetchBoreholeReportsSuccess(
                        boreholeId,
                        response,
                        DateTime.Now));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Walks categories, then report types, then intervals, then file groups. It keeps groups
        /// whose file has SensorId 11 and whose FileTypeId, turned into a string, equals the
        /// collection's. The first match in traversal order is returned, or null. For example, a
        /// collection FileTypeId of "5" matches a file with FileTypeId 5 but not one with 50.
        /// </summary>
        private BoreholeReportModel GetReportModel(IEnumerable<ReportCategory> reportCategories)
        {
            // find product for collection
            var boreholeReportModels = new List<BoreholeReportModel>();
            foreach (ReportCategory category in reportCategories)
                foreach (BoreholeReportType boreholeReportType in category.Reports)
                    foreach (ReportInterval interval in boreholeReportType.Intervals)
                        boreholeReportModels.AddRange(interval.ReportFileGroups.Where(x => x.File.SensorId == 11 && x.File?.FileTypeId.ToString() == _externalReportCollection.FileTypeId));

            return boreholeReportModels.FirstOrDefault();
        }

        /// <summary>
        /// Each call makes a fresh GUID id. Name, description, project and type come from the
        /// collection, so every borehole's import carries the collection's display name.
        /// </summary>
        private ImportedReport GetImportedReport(string boreholeId)
        {
            return new ImportedReport
            {
                Id = Guid.NewGuid().ToString(),
                Name = _externalReportCollection.DisplayName,
                BoreholeId = boreholeId,
                Description = _externalReportCollection.Description,
                ProjectId = _externalReportCollection.ProjectId,
                Type = _externalReportCollection.ReportType
            };
        }
    }
}
