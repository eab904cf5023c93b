/*
 * Remembers report-related messages for each user and replays them into the store. On sign-in, or
 * in Initialize when credentials already hold a username, it loads that user's UserData through
 * JsonPersistor, keyed by username. For each message it lets the rest of the pipeline run first,
 * then updates the three lists and saves. When boreholes for a project arrive, it re-dispatches
 * the stored messages that belong to them. _userData stays null until LoadDataForUser runs.
 */
using Mitatix.App.Common.Components.Login.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Wpf.Telemetries;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.UserData
{
    public class UserDataMiddleware : IMiddleware<AppState>
    {
        public UserDataMiddleware(ICredentialStore credentialStore, IDataStore dataStore, IMvxFileStore fileStore, IExternalAnalytics analytics)
        {
            _credentialStore = credentialStore;
            _fileStore = fileStore;
            _persistor = new JsonPersistor(dataStore, analytics);
        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Sign-out is handled before next so the data is saved while _username still names the
            // outgoing user. Clearing it afterwards turns later saves into no-ops until the next
            // sign-in.
            if(message.MessageType is "UserSignOut")
            {
                SaveUserData(store);
                _username = null;
            }

            // The rest of the pipeline sees the message before any list changes or replayed
            // dispatches below.
            next(message);
            switch (message.MessageType)
            {
                case "UserSignedIn":

                    LoadDataForUser(message.To<UserSignedIn>().Username, store);

                    return;

                case "FetchBoreholesSuccess":

                    var fetchBoreholesSuccessMessage = message.To<FetchBoreholesSuccess>();

                    // Replays only the stored messages tied to this fetch: imported reports whose
                    // BoreholeId matches a fetched borehole, and collections and renames whose
                    // ProjectId matches.
                    foreach (var borehole in fetchBoreholesSuccessMessage.Boreholes)
                    {

                        foreach(var report in _userData.ImportedReports.Where(x => x.BoreholeId == borehole._id))
                        {
                            // Each replay passes through Handle again. The report is the same
                            // instance already in the list, so the Contains check in the
                            // AddImportedReport case keeps it from being stored twice.
                            store.Dispatch(report);
                        }
                    }

                    foreach (var externalReportCollections in _userData.ExternalReportsCollections.Where(x => x.ProjectId == fetchBoreholesSuccessMessage.ProjectId))
                    {
                        store.Dispatch(externalReportCollections);
                    }

                    foreach(var toBeRenamedCollection in _userData.RenameExternalReportCollection.Where(x => x.ProjectId == fetchBoreholesSuccessMessage.ProjectId))
                    {
                        store.Dispatch(toBeRenamedCollection);
                    }

                    return;

                case "AddImportedReport":

                    var newReportMessage = message.To<AddImportedReport>();

                    if (!_userData.ImportedReports.Contains(newReportMessage))
                    {
                        // A stored report with the same borehole and name is replaced. Example: a
                        // stored "Log" for B1 and a new "Log" for B1 removes the old entry,
                        // dispatches DeleteImportedReport for it, then adds the new one and saves.
                        var replacedReport = _userData.ImportedReports.FirstOrDefault(x => (x.BoreholeId == newReportMessage.BoreholeId && x.ImportedReport.Name == newReportMessage.ImportedReport.Name));
                        if (replacedReport != null)
                        {
                            _userData.ImportedReports.Remove(replacedReport);
                            store.Dispatch(new DeleteImportedReport(replacedReport.ImportedReport, _fileStore));
                        }
                        _userData.ImportedReports.Add(newReportMessage);
                        SaveUserData(store);
                    }

                    return;

                case "ImportedReportDeleted":

                    var imoprtedReportDeletedMessage = message.To<ImportedReportDeleted>();
                    AddImportedReport reportToDelete = null; 

                    // The loop does not stop at a match, so if several entries share the Id, the
                    // last one is removed. Only one entry goes per message.
                    foreach(var r in _userData.ImportedReports)
                    {
                        if(r.ImportedReport.Id == imoprtedReportDeletedMessage.ImportedReport.Id)
                        {
                            reportToDelete = r;
                        }
                    }

                    if (reportToDelete != null)
                    {
                         _userData.ImportedReports.Remove(reportToDelete);
                         SaveUserData(store);
                    }

                    return;

                case "AddReportsToExternalReportCollection":

                    var addReportsToExternalReportMessage = message.To<AddReportsToExternalReportCollection>();

                    // Collections are deduplicated by _id: the first stored message for a
                    // collection is kept and later ones are ignored.
                    if (!_userData.ExternalReportsCollections.Any(x => x.ExternalReportCollection._id == addReportsToExternalReportMessage.ExternalReportCollection._id))
                    {
                        _userData.ExternalReportsCollections.Add(addReportsToExternalReportMessage);
                        SaveUserData(store);
                    }

                    return;

                case "DeleteExternalReportCollection":

                    var delteExternalReportsMessage = message.To<DeleteExternalReportCollection>();
                    // When nothing matches, FirstOrDefault yields null and Remove just returns
                    // false.
                    var reportCollectionToDelete = _userData.ExternalReportsCollections.FirstOrDefault(x => x.ExternalReportCollection._id == delteExternalReportsMessage.ExternalReportCollection._id);

                    _userData.ExternalReportsCollections.Remove(reportCollectionToDelete);
                    // Pending renames of the deleted collection are dropped too. The break leads
                    // to the save after the switch.
                    _userData.RenameExternalReportCollection.RemoveAll(x => x.ExternalReportCollection._id == delteExternalReportsMessage.ExternalReportCollection._id);
                    break;

                case "ExternalReportCollectionRenamedMessage":

                    var renameMessage = message.To<ExternalReportCollectionRenamedMessage>();

                    // Only renames of private collections are remembered.
                    if(renameMessage.ExternalReportCollection.IsPrivate)
                    {
                        _userData.RenameExternalReportCollection.Add(renameMessage);
                        SaveUserData(store);
                    }

                    return;

                case "ShareExternalReportCollectionSucceeded":
                case "CreateExternalReportCollectionSucceeded":
                    // Both message types are read through the shared interface. A message that
                    // does not implement it throws InvalidCastException here.
                    var sharedExternalReportMessage = (IExternalReportCollectionSucceeded)message;

                    // OriginalId identifies the locally stored entry. On success, that entry and
                    // its renames are dropped.
                    var sharedExternalReportCollection = _userData.ExternalReportsCollections.FirstOrDefault(x => x.ExternalReportCollection._id == sharedExternalReportMessage.OriginalId);
                    _userData.ExternalReportsCollections.Remove(sharedExternalReportCollection);
                    _userData.RenameExternalReportCollection.RemoveAll(x => x.ExternalReportCollection._id == sharedExternalReportMessage.OriginalId);

                    break;

                default:
                    return;
            }

            // Reached only by the cases that end in break; cases that return save for themselves,
            // and only when they changed something.
            SaveUserData(store);
        }

        public void Initialize(IStore<AppState> store)
        {
            if (string.IsNullOrWhiteSpace(_credentialStore.Username)) return;

            LoadDataForUser(_credentialStore.Username, store);

            // Only imported reports are replayed at startup; collections and renames wait for
            // FetchBoreholesSuccess.
            foreach (var m in _userData.ImportedReports)
            {
                store.Dispatch(m);
            }
        }

        private void LoadDataForUser(string username, IStore<AppState> store)
        {
            _username = username;

            try
            {
                // A missing record or any exception while loading gives an empty UserData instead
                // of failing.
                _userData = _persistor.Get<UserData>(_username) ?? new UserData();
            }
            catch (Exception)
            {
                _userData = new UserData();
            }

            // Lists absent from the stored record come back null. Replacing them lets Handle
            // enumerate without null checks.
            if (_userData.ImportedReports == null)
            {
                _userData.ImportedReports = new List<AddImportedReport>();
            }

            if (_userData.ExternalReportsCollections == null)
            {
                _userData.ExternalReportsCollections = new List<AddReportsToExternalReportCollection>();
            }

            if (_userData.RenameExternalReportCollection == null)
            {
                _userData.RenameExternalReportCollection = new List<ExternalReportCollectionRenamedMessage>();
            }
        }

        private void SaveUserData(IStore<AppState> store)
        {
            // Skipped before sign-in and after sign-out, when no username is held.
            if (string.IsNullOrWhiteSpace(_username)) return;

            _persistor.Save(_userData, _username);
        }

        private readonly ICredentialStore _credentialStore;
        private readonly IMvxFileStore _fileStore;
        private readonly JsonPersistor _persistor;
        private UserData _userData;
        private string _username;
    }
}
