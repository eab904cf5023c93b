/*
 * Posts one request asking the client-resources service to generate boundary reports for a
 * borehole from an external report collection chosen in the three-band report wizard. Execute
 * dispatches a start message and reads the project from current state to get the client and
 * project ids. It then builds the endpoint path from those ids, the wizard's borehole and the
 * collection's file type, and awaits the post. Finally it dispatches a success or failure message
 * and passes null or the exception to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class GenerateProjectBoundaryReportsFromExternalReportCollectionAction : AsyncAction<AppState>
    {
        public const string Type = "GenerateProjectBoundaryReportsForExternalReportCollectionAction";

        public ThreeBandReportWizardContext Result { get; }
        public ReportConstruction Construction { get; }
        public Action<Exception> Callback { get; }

        /// <summary>
        /// Resolved from the MvvmCross container when the action is constructed, not when Execute
        /// runs, so the registration must exist by then.
        /// </summary>
        private readonly IMicroServiceRequestInterface _requestInterface =
            Mvx.Resolve<IMicroServiceRequestInterface>();

        public GenerateProjectBoundaryReportsFromExternalReportCollectionAction(
            ThreeBandReportWizardContext result,
            ReportConstruction construction,
            Action<Exception> callback) : base(Type)
        {
            Result = result;
            Callback = callback;
            Construction = construction;
        }

        /// <summary>
        /// Body of the post: the whole collection, report settings derived from it, and whether
        /// existing reports should be overridden.
        /// </summary>
        public class Request
        {
            public ExternalReportCollection ExternalReport { get; set; }
            public ReportSettings ReportDetails { get; set; }
            public bool OverrideExistingReports { get; set; }
        }

        /// <summary>
        /// Reply shape; Payload is built from the nested classes declared after ReportSettings.
        /// </summary>
        public class Response
        {
            public string Message { get; set; }
            public int Count { get; set; }
            public BoundaryReportGeneratorDataPayload Payload { get; set; }
        }

        public class ReportSettings
        {
            public string ReportTypeId { get; set; }
            public string ReportName { get; set; }
            public string ReportCategory { get; set; }
        }

        /// <summary>
        /// Collection as it appears in the response payload, with its id under Id rather than _id.
        /// </summary>
        public class RequestExternalReportCollection
        {
            public string Id { get; set; }
            public string ProjectId { get; set; }
            public string FileTypeId { get; set; }
            public string DisplayName { get; set; }
            public int ReportType { get; set; }
            public long DateModified { get; set; }
            public ReportConstruction Construction { get; set; }
            public string Description { get; set; }
            public File File { get; set; }
        }

        public class FileData
        {
        }

        public class Borehole
        {
            public string Id { get; set; }
            public double? BoreholeDepth { get; set; }
            public string BoreholeName { get; set; }
            public string ProjectId { get; set; }
            public string ClientId { get; set; }
            public DateTime? ImportDate { get; set; }
            public int? BoxCount { get; set; }
            public bool? InFeet { get; set; }
            public object LegacyData { get; set; }
            public string MessagePayloadId { get; set; }
            public bool? HasMultipleAttachment { get; set; }
            public bool? HasAttachment { get; set; }
            public bool? HasProducts { get; set; }
            public string BoreholeAlias { get; set; }
        }

        public class RequestParams
        {
            public string BoreholeId { get; set; }
            public string ClientId { get; set; }
            public string ProjectId { get; set; }
            public string ProductId { get; set; }
            public string SensorId { get; set; }
            public string Interval { get; set; }
            public string ReportName { get; set; }
            public string ReportTypeId { get; set; }
            public string ReportCategory { get; set; }
        }

        public class RequestBody
        {
            public string ReportTypeId { get; set; }
            public string ReportName { get; set; }
            public string ReportCategory { get; set; }
        }

        public class UserRequest
        {
            public RequestParams Params { get; set; }
            public RequestBody Body { get; set; }
            public RequestUser User { get; set; }
        }

        public class RequestUser
        {
            public User Claims { get; set; }
        }

        /// <summary>
        /// Top of the response payload, linking the collection, its borehole, the request as the
        /// service saw it, and the override flag. The flag is nullable here, while the request
        /// sends a plain bool.
        /// </summary>
        public class BoundaryReportGeneratorDataPayload
        {
            public RequestExternalReportCollection ExternalReport { get; set; }
            public List<object> Files { get; set; }
            public List<FileData> PopulatedFiles { get; set; }
            public Borehole Borehole { get; set; }
            public UserRequest Req { get; set; }
            public bool? OverrideExistingReports { get; set; }
        }

        /// <summary>
        /// Errors from the state lookup, from building the request or from the post all reach the
        /// catch, so failures are reported through a message and the callback instead of being
        /// rethrown.
        /// </summary>
        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Dispatched before the try, so the start message goes out even if the project lookup
            // fails right after it.
            dispatch(new GenerateProjectBoundaryReportsFromExternalReportCollectionStartMessage());

            try
            {
                // The project is looked up by the collection's ProjectId in current state; its
                // ClientId and _id go into the path.
                var project = AppStateSelectors.GetProject(getState(), Result.ExternalReportCollection.ProjectId);

                var clientId = project.ClientId;
                var projectId = project._id;
                var boreholeId = Result.BoreholeId;
                // Sensor and interval are fixed path segments; only the project, client, borehole
                // and product segments change per call, and product is the collection's file type
                // id.
                var sensorId = 11;
                var productId = Result.ExternalReportCollection.FileTypeId;
                var intervalId = 1;

                // For example, projectId "p1", clientId "c1", boreholeId "b1" and FileTypeId "f1"
                // give
                // clientresources/v1/boundaryReportGenerator/project/p1/client/c1/borehole/b1/sensor/11/product/f1/interval/1.
                await _requestInterface.Post<Response, Request>(
                    $"clientresources/v1/boundaryReportGenerator/project/{projectId}/client/{clientId}/borehole/{boreholeId}/sensor/{sensorId}/product/{productId}/interval/{intervalId}",
                    new Request
                    {
                        ExternalReport = Result.ExternalReportCollection,
                        ReportDetails = new ReportSettings
                        {
                            ReportTypeId = Result.ExternalReportCollection.ReportType.ToString(),
                            ReportName = Result.ExternalReportCollection.DisplayName,
                            ReportCategory = null,
                        },
                        OverrideExistingReports = Result.IsReplaceReportsSelected,
                    });

                // Reached only after the post completes without throwing; the callback then gets
                // null to signal success.
                dispatch(new GenerateProjectBoundaryReportsFromExternalReportCollectionSuccessMessage());
                Callback?.Invoke(null);
            }
            catch (Exception ex)
            {
                // The failure message and the callback receive the same exception.
                dispatch(new GenerateProjectBoundaryReportsFromExternalReportCollectionFailureMessage(ex));
                Callback?.Invoke(ex);
            }
        }
    }
}
