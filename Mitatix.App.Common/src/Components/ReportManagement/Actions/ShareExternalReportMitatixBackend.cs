/*
 * Shares a set of locally imported report files with a backend as one external report collection,
 * reporting each stage through dispatched messages. Execute first creates the collection on the
 * metadata service, and the returned copy must carry a FileTypeId, since that id becomes part of
 * every upload path. Each imported report is then uploaded on its own: a failed upload is
 * dispatched and the loop moves on, while a successful one also dispatches deletion of the local
 * import. After the loop, a one-shot timer reloads the open borehole's reports 30 seconds later.
 * The message classes below carry the collection, its project id and, where needed, the borehole
 * id and exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ReportManagement.Messages;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
  public class ShareExternalReportCollection : AsyncAction<AppState>
  {
    public const string Type = "ShareExternalReportCollection";

    /// <summary>
    /// These services are resolved from the Mvx container as the action is constructed, so they
    /// must be registered before any instance is created.
    /// </summary>
    private readonly IBoreholeProductReadModel              _boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
    private readonly IBoreholeMetadataService               _boreholeMetadataService  = Mvx.Resolve<IBoreholeMetadataService>();
    private readonly IMicroServiceOfferInterface            _fileOfferer              = Mvx.Resolve<IMicroServiceOfferInterface>();
    private readonly IMvxFileStore                          _fileStore                = Mvx.Resolve<IMvxFileStore>();
    /// <summary>
    /// Optional. It gets null when the whole action finishes and the exception when the collection
    /// step fails. Per-report upload failures never reach it.
    /// </summary>
    private readonly System.Action<Exception>               _callback;

    public ShareExternalReportCollection(string clientId, ExternalReportCollection externalReportCollection, IEnumerable<ImportedReport> importedReports, Action<Exception> callback = null) : base(Type)
    {
      ClientId                 = clientId;
      ExternalReportCollection = externalReportCollection;
      ImportedReports          = importedReports;
      _callback                = callback;
    }
    public ExternalReportCollection ExternalReportCollection { get; }
    public IEnumerable<ImportedReport> ImportedReports { get; }
    public string ClientId { get; }
    /// <summary>
    /// Messages go out in this order: Started, then Succeeded, then for each report either Shared
    /// followed by DeleteImportedReport or FailedToShare, then Completed. Failed can replace any
    /// step after Started.
    /// </summary>
    public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
    {
      dispatch(new ShareExternalReportCollectionsStarted(ExternalReportCollection));
      try
      {
        //call the backend here with the ReportCollection
        ExternalReportCollection externalReportCollectionReturned = await _boreholeMetadataService.CreateExternalReportCollection(ExternalReportCollection);
        //make sure it has a fileTypeId, if not error

        if (string.IsNullOrWhiteSpace(externalReportCollectionReturned.FileTypeId))
        {
          // The action ends here: no Completed message is dispatched and the callback gets the
          // failure.
          var exception = new Exception("Reports cannot be uploaded because we could not allocate a fileTypeId.");
          dispatch(new ShareExternalReportCollectionFailed(ExternalReportCollection, exception));
          _callback?.Invoke(exception);
          return;
        }

        //if we did get the fileTypeId, then fetch and replace the reportCollection
        dispatch(new ShareExternalReportCollectionSucceeded(ExternalReportCollection._id, externalReportCollectionReturned));

        // Reports are uploaded one at a time, in the order the enumerable yields them. An
        // exception thrown while enumerating escapes to the outer catch, so Failed can follow an
        // already dispatched Succeeded.
        foreach (var importedReport in ImportedReports)
        {
          // This inner try confines a failure to the current report, so the remaining reports are
          // still attempted.
          try
          {
            //send the PUTs
            string path = $"/filemanagement/v1/boreholereport/project/{externalReportCollectionReturned.ProjectId}/client/{ClientId}/borehole/{importedReport.BoreholeId}/sensor/11/product/{externalReportCollectionReturned.FileTypeId}/interval/1";
            // The path uses the returned collection, not the submitted one. With ProjectId "p1",
            // ClientId "c1", BoreholeId "b1" and FileTypeId "f1", it becomes
            // /filemanagement/v1/boreholereport/project/p1/client/c1/borehole/b1/sensor/11/product/f1/interval/1.
            var file = new FileOnDisk(_fileStore, importedReport.Path);

            // The display name is passed both as the first argument and as reportName.
            // reportTypeId is the ReportType enum's integer value as text, so a value of 3 is sent
            // as "3".
            HttpResponseMessage httpResponseMessage = await _fileOfferer.PutFile(externalReportCollectionReturned.DisplayName, path, file,CancellationToken.None, 
              new Dictionary<string, string>() {{"reportTypeId",((int)externalReportCollectionReturned.ReportType).ToString()},{"reportName",externalReportCollectionReturned.DisplayName} });
            // A non-success status throws HttpRequestException. The upload then falls into the
            // catch below, so neither the Shared message nor the local deletion happens.
            httpResponseMessage.EnsureSuccessStatusCode();
            dispatch(new ImportedReportSharedMessage(externalReportCollectionReturned, importedReport));


            // The local import is deleted only after a confirmed upload, so a failed report stays
            // on disk and can be shared again.
            dispatch(new DeleteImportedReport(importedReport, _fileStore));
          }
          catch (Exception e)
          {
            // The exception is passed on in the message, not rethrown, so the loop continues with
            // the next report.
            dispatch(new ImportedReportFaliedToShareMessage(externalReportCollectionReturned, importedReport,e));
          }
        }

        // Completed is dispatched even when every report failed. Only the per-report messages tell
        // those outcomes apart.
        dispatch(new ShareExternalReportCollectionCompleted(externalReportCollectionReturned));

        //set soome time for 30 secs to call the refresh again
        timer = new Timer(
          state => RefreshBoreholeReports(getState().NavigationState.BoreholeId, dispatch, state),
          null,
          30000,
          Timeout.Infinite);


        // The timer just scheduled fires once: the due time is 30000 ms and the period is
        // Timeout.Infinite. It reads NavigationState.BoreholeId when it fires, not now, so it
        // refreshes whichever borehole is open at that moment.
        _callback?.Invoke(null);
      }
      catch (Exception e)
      {
        // This catches failures of the collection call and of anything outside the per-report try.
        // The submitted collection is reported, because a returned one may not exist.
        dispatch(new ShareExternalReportCollectionFailed(ExternalReportCollection,e));
        _callback?.Invoke(e);
      }
    } 

    /// <summary>
    /// This timer callback is async void, so the empty catch keeps any exception from escaping onto
    /// a thread-pool thread. A blank borehole id skips the fetch. The finally always disposes the
    /// timer and clears the field, whatever the outcome.
    /// </summary>
    async void RefreshBoreholeReports(string boreholeId, Action<Message> dispatch, object state)
    {
      try
      {
        if (!string.IsNullOrWhiteSpace(boreholeId))
        {
          BoreholeReportProductModel foundReports =
            await this._boreholeProductReadModel.GetReportsForBorehole(boreholeId);

          // The fetch result is stamped with local time (DateTime.Now).
          dispatch(new FetchBoreholeReportsSuccess(boreholeId,
            foundReports, DateTime.Now));
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        timer?.Dispose();
        timer = null;
      }
    }

    /// <summary>
    /// This field keeps the timer referenced until it has fired, so it cannot be garbage-collected
    /// before then. RefreshBoreholeReports disposes it and resets the field to null.
    /// </summary>
    Timer timer;

  }



  /// <summary>
  /// Dispatched once for each uploaded report. Project and borehole ids are read through to the
  /// held objects on every access, not copied.
  /// </summary>
  public class ImportedReportSharedMessage : Message, IProjectSpecific, IBoreholeSpecific
  {
    public const string Type = "ImportedReportSharedMessage";

    public ImportedReportSharedMessage(ExternalReportCollection externalReportCollection, ImportedReport importedReport) :base(Type)
    {
      ImportedReport = importedReport;
      ExternalReportCollection = externalReportCollection;
    }
    public string ProjectId
    {
      get { return ExternalReportCollection.ProjectId; }
    }
    public string BoreholeId
    {
      get { return ImportedReport.BoreholeId; }
    }
    public ImportedReport ImportedReport { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
  }

  /// <summary>
  /// This is the per-report failure counterpart of ImportedReportSharedMessage, and it also carries
  /// the exception that stopped that upload.
  /// </summary>
  public class ImportedReportFaliedToShareMessage : Message, IProjectSpecific, IBoreholeSpecific
  {
    public const string Type = "ImportedReportFaliedToShareMessage";

    public ImportedReportFaliedToShareMessage(ExternalReportCollection externalReportCollection, ImportedReport importedReport, Exception exception) :base(Type)
    {
      ImportedReport = importedReport;
      ExternalReportCollection = externalReportCollection;
      Exception = exception;
    }
    public string ProjectId
    {
      get { return ExternalReportCollection.ProjectId; }
    }
    public string BoreholeId
    {
      get { return ImportedReport.BoreholeId; }
    }
    public ImportedReport ImportedReport { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
    public Exception Exception { get; }
  }

  /// <summary>
  /// Dispatched before any backend call and carries the collection as submitted. ProjectId is
  /// copied once, at construction.
  /// </summary>
  public class ShareExternalReportCollectionsStarted : Message, IProjectSpecific
  {
    public const string Type = "ShareExternalReportCollectionsStarted";


    public ShareExternalReportCollectionsStarted(ExternalReportCollection externalReportCollection) : base(Type)
    {
      ProjectId = externalReportCollection.ProjectId;
      ExternalReportCollection = externalReportCollection;
    }

    public string ProjectId { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
  }
  /// <summary>
  /// OriginalId is the submitted collection's _id, and ExternalReportCollection is the backend's
  /// returned copy. A handler can therefore find the local entry by its old id and swap in the
  /// returned one. ProjectId comes from the returned copy.
  /// </summary>
  public class ShareExternalReportCollectionSucceeded : Message, IProjectSpecific,IExternalReportCollectionSucceeded
  {
    public const string Type = "ShareExternalReportCollectionSucceeded";


    public ShareExternalReportCollectionSucceeded(string originalId, ExternalReportCollection externalReportCollection) : base(Type)
    {
      ProjectId = externalReportCollection.ProjectId;
      ExternalReportCollection = externalReportCollection;
      OriginalId = originalId;
    }

    public string ProjectId { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
    public string OriginalId { get; }
  }
  /// <summary>
  /// Dispatched once after all uploads have been attempted, carrying the returned collection.
  /// </summary>
  public class ShareExternalReportCollectionCompleted : Message, IProjectSpecific
  {
    public const string Type = "ShareExternalReportCollectionCompleted";


    public ShareExternalReportCollectionCompleted(ExternalReportCollection externalReportCollection) : base(Type)
    {
      ProjectId = externalReportCollection.ProjectId;
      ExternalReportCollection = externalReportCollection;
    }

    public string ProjectId { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
  }

  /// <summary>
  /// Carries the submitted collection and the cause. It is used both for a missing FileTypeId and
  /// for any exception caught in Execute's outer catch.
  /// </summary>
  public class ShareExternalReportCollectionFailed : Message, IProjectSpecific
  {
    public const string Type = "ShareExternalReportCollectionFailed";


    public ShareExternalReportCollectionFailed(ExternalReportCollection externalReportCollection, Exception exception) : base(Type)
    {
      ProjectId = externalReportCollection.ProjectId;
      Exception = exception;
      ExternalReportCollection = externalReportCollection;
    }

    public string ProjectId { get; }
    public Exception Exception { get; }
    public ExternalReportCollection ExternalReportCollection { get; }
  }
}
