/*
 * Drives the create and manage workspace dialogs against a store that has a borehole open and a
 * loopback service that answers routed HTTP calls, then checks the requests sent, the dialog's
 * error and closing, and the project's state. Each test registers the loopback service and a
 * navigation recorder before it builds the store and the dialog that use them. Selected puts
 * workspace W1 in place and waits until it is selected, so each dialog starts from a known
 * selection. Tests that expect no request call Settle before asserting, so that queued work has
 * finished and a late request would still be seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.ProjectFinder.Workspaces;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Creating, editing and deleting workspaces from their dialogs (SaveWorkspace, DeleteWorkspace and the reducers).</summary>
    public class WorkspaceEditTests
    {
        /// <summary>
        /// This is the reply to a workspace save: workspace W9 titled Mine under P1, with one layer
        /// b, shown to no one. The edit tests reuse it with the id and title changed to W1 and
        /// Renamed.
        /// </summary>
        private const string Saved = "{\"_id\":\"W9\",\"projectId\":\"P1\",\"title\":\"Mine\",\"layers\":[{\"productId\":\"b\",\"sensor\":2,\"order\":1}],\"graphs\":[],\"accessControl\":{\"everyone\":\"None\"}}";

        /// <summary>The store with workspace W1 ("Logging", layer b) selected on the open borehole.</summary>
        private static AppStore Selected(params IXTADOR.Shared.Services.Workspace.DataTransferObjects.WorkspaceDTO[] others)
        {
            // Layer b is the layer the create test later expects in the posted body, so the new
            // workspace is built from what W1 shows.
            var logging = Workspace("W1", "Logging", Layer("b", 1));
            // Any extra workspaces are appended after W1, so Logging stays first in the list.
            var store = AppStore.Finder(OpenBorehole(new[] { logging }.Concat(others).ToArray()));
            Select(store, logging);
            // Selection goes through the store, so the helper waits for W1 to be the project's
            // selected workspace before any dialog reads the state.
            store.WaitFor(s => s.GetProject("P1").SelectedWorkspace._id == "W1", "W1 selected");
            return store;
        }

        [Fact]
        public void CreatingAWorkspaceSavesTheShownLayersUnderTheNewTitleAndCloses()
        {
            using (var service = new Loopback().Register())
            {
                // Only the POST route answers. Its reply carries id W9, which the test later
                // expects to become the selected workspace.
                service.Route("POST /clientresources/v1/project/P1/workspace", Saved);
                var navigation = Navigation.Register();
                var store = Selected();
                var dialog = new CreateWorkspaceViewModel(store.Store);
                // The dialog is resumed first, as a shown dialog would be, and its fields are set
                // only after that.
                dialog.OnResume();

                dialog.Title = "Mine";
                dialog.CreateWorkspaceCommand.Execute(null);

                // The wait ends once the navigation recorder has seen this dialog closed. The POST
                // and the state are checked only after that.
                store.WaitFor(s => navigation.Closed.Contains(dialog), "the dialog to close");
                // Item1 of a recorded request is its method and path, and Item3 is its body.
                var posted = service.Requests.Single(r => r.Item1.StartsWith("POST")).Item3;
                Assert.Contains("\"title\":\"Mine\"", posted);
                Assert.Contains("\"productId\":\"b\"", posted);
                var project = store.State.GetProject("P1");
                // The new workspace is appended after Logging and selected under the id from the
                // reply. The project is left editing it.
                Assert.Equal(new[] { "Logging", "Mine" }, project.Workspaces.Select(w => w.Title));
                Assert.Equal("W9", project.SelectedWorkspace._id);
                Assert.True(project.IsEditingWorkspace);
            }
        }

        /// <summary>
        /// In every row the dialog refuses to post. An empty title sends nothing and leaves Error
        /// null. LOGGING clashes with Logging although the case differs. Copy with no source picked
        /// asks for one.
        /// </summary>
        [Theory]
        [InlineData("", CreateWorkspaceOptions.New, null)]
        [InlineData("LOGGING", CreateWorkspaceOptions.New, "A workspace with this title already exists, please enter a different title for your workspace.")]
        [InlineData("Mine", CreateWorkspaceOptions.Copy, "Please select a workspace to copy.")]
        public void ANewWorkspaceNeedsAnUnusedTitleAndACopyASource(string title, CreateWorkspaceOptions option, string error)
        {
            using (var service = new Loopback().Register())
            {
                Navigation.Register();
                var store = Selected();
                var dialog = new CreateWorkspaceViewModel(store.Store);
                dialog.OnResume();

                dialog.SelectedOption = option;
                dialog.Title = title;
                dialog.CreateWorkspaceCommand.Execute(null);
                // Settle lets queued work finish, so that a POST sent late would still fail the
                // check below.
                store.Settle();

                Assert.Equal(error, dialog.Error);
                Assert.DoesNotContain(service.Paths, p => p.StartsWith("POST"));
            }
        }

        [Fact]
        public void ANewWorkspaceKeepsNoSeriesOfASourcePickedAndThenDropped()
        {
            using (var service = new Loopback().Register())
            {
                service.Route("POST /clientresources/v1/project/P1/workspace", Saved);
                var navigation = Navigation.Register();
                var source = Workspace("W2", "Source", Layer("a", 1));
                // The source carries a series. If the series leaked into the new workspace, its
                // key would appear in the posted body.
                source.Series = new Dictionary<string, WorkspaceSeriesContainer> { ["copper grade"] = new WorkspaceSeriesContainer { Title = "Copper grade" } };
                var store = Selected(source);
                var dialog = new CreateWorkspaceViewModel(store.Store);
                dialog.OnResume();

                // Copy is picked with W2 as the source and then dropped for New. The workspace
                // must then be built from the shown layer b, not from W2's layer a or its series.
                dialog.SelectedOption = CreateWorkspaceOptions.Copy;
                dialog.SelectedWorkspace = dialog.Workspaces.Single(w => w._id == "W2");
                dialog.SelectedOption = CreateWorkspaceOptions.New;
                dialog.Title = "Mine";
                dialog.CreateWorkspaceCommand.Execute(null);

                store.WaitFor(s => navigation.Closed.Contains(dialog), "the dialog to close");
                var posted = service.Requests.Single(r => r.Item1.StartsWith("POST")).Item3;
                Assert.Contains("\"productId\":\"b\"", posted);
                Assert.DoesNotContain("copper grade", posted);
            }
        }

        /// <summary>Publishing shows the workspace to everyone; making it the default also reloads the list.</summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void EditingAWorkspaceSavesItsDetails(bool makeDefault, bool reloaded)
        {
            using (var service = new Loopback().Register())
            {
                // The PUT reply is Saved with id W1 and title Renamed, matching what the dialog
                // sends.
                service.Route("PUT /clientresources/v1/project/P1/workspace/W1", Saved.Replace("W9", "W1").Replace("Mine", "Renamed"));
                var navigation = Navigation.Register();
                var store = Selected();
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();
                // OnResume starts the edit. Waiting for IsEditingWorkspace keeps the field changes
                // from racing it.
                store.WaitFor(s => s.GetProject("P1").IsEditingWorkspace, "the edit to start");

                dialog.Title = "Renamed";
                // Each row sets exactly one of published and default. The published row expects
                // Everyone View. The default row expects Everyone None plus a reload of the list.
                dialog.IsPublished = !makeDefault;
                dialog.IsDefault = makeDefault;
                dialog.AcceptCommand.Execute(null);

                store.WaitFor(s => navigation.Closed.Contains(dialog), "the dialog to close");
                // The reload is a GET of the project's workspace list that may arrive after the
                // dialog closes, so it is waited for on its own when a row expects it.
                if (reloaded) store.WaitFor(_ => service.Paths.Contains("GET /clientresources/v1/project/P1/workspace/"), "the workspaces' reload");
                var put = service.Requests.Single(r => r.Item1.StartsWith("PUT")).Item3;
                // The PUT body spells its members in Pascal case, unlike the camel case POST body
                // checked in the create test.
                Assert.Contains("\"Title\":\"Renamed\"", put);
                Assert.Contains(makeDefault ? "\"Everyone\":\"None\"" : "\"Everyone\":\"View\"", put);
                Assert.Contains("\"IsDefault\":" + (makeDefault ? "true" : "false"), put);
                Assert.Equal(reloaded, service.Paths.Contains("GET /clientresources/v1/project/P1/workspace/"));
                Assert.Equal("Renamed", store.State.GetProject("P1").Workspaces.Single().Title);
            }
        }

        [Fact]
        public void ABlankTitleIsNotSaved()
        {
            using (var service = new Loopback().Register())
            {
                Navigation.Register();
                var store = Selected();
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();

                // A title of a single space counts as blank. The dialog sets the title error and
                // sends no PUT.
                dialog.Title = " ";
                dialog.AcceptCommand.Execute(null);
                store.Settle();

                Assert.Equal("Please enter a title for your workspace.", dialog.Error);
                Assert.DoesNotContain(service.Paths, p => p.StartsWith("PUT"));
            }
        }

        [Fact]
        public void AFailedSaveIsShownInTheDialog()
        {
            using (var service = new Loopback().Register())
            {
                // The PUT answers 403, so the save fails with the reply's body.
                service.Route("PUT /clientresources/v1/project/P1/workspace/W1", "{\"title\":\"Not allowed\"}", 403);
                var navigation = Navigation.Register();
                var store = Selected();
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();

                dialog.AcceptCommand.Execute(null);

                // After the failure the dialog shows an error and is no longer busy. The project
                // keeps a save error message and the dialog stays open.
                store.WaitFor(s => dialog.Error != null, "the error");
                Assert.False(dialog.IsBusy);
                Assert.NotNull(store.State.GetProject("P1").WorkspaceSaveErrorMessage);
                Assert.DoesNotContain(dialog, navigation.Closed);
            }
        }

        [Fact]
        public void CancellingTheEditEndsIt()
        {
            using (new Loopback().Register())
            {
                var navigation = Navigation.Register();
                var store = Selected();
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();
                store.WaitFor(s => s.GetProject("P1").IsEditingWorkspace, "the edit to start");

                // Cancelling both ends the project's edit and closes the dialog.
                dialog.CancelCommand.Execute(null);

                store.WaitFor(s => !s.GetProject("P1").IsEditingWorkspace, "the edit to end");
                Assert.Contains(dialog, navigation.Closed);
            }
        }

        [Fact]
        public void DeletingTheSelectedWorkspaceFallsBackToTheDefaultOne()
        {
            using (var service = new Loopback().Register())
            {
                service.Route("DELETE /clientresources/v1/project/P1/workspace/W1", "{}");
                Navigation.Register();
                var fallback = Workspace("W2", "Standard");
                // W2 is marked default, so the selection falls back to it once W1 is deleted.
                fallback.IsDefault = true;
                var store = Selected(fallback);
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();

                dialog.DeleteCommand.Execute(null);

                // The delete has been applied once only W2 is left in the list.
                store.WaitFor(s => s.GetProject("P1").Workspaces.Count() == 1, "the delete");
                Assert.Equal("W2", store.State.GetProject("P1").SelectedWorkspace._id);
                // The delete also marks WorkspaceSaveState in the navigation state as done.
                Assert.True(store.State.NavigationState.WorkspaceSaveState.Done);
            }
        }

        [Fact]
        public void DeletingTheOnlyWorkspaceLeavesNoneSelectedAndAReportCanStillBeExplored()
        {
            using (var service = new Loopback().Register())
            {
                service.Route("DELETE /clientresources/v1/project/P1/workspace/W1", "{}");
                Navigation.Register();
                var store = Selected();
                var dialog = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                dialog.OnResume();

                dialog.DeleteCommand.Execute(null);
                store.WaitFor(s => !s.GetProject("P1").Workspaces.Any(), "the delete");

                // The message is reduced straight onto the state left by the delete. This shows
                // that exploring a report with no workspaces left keeps the selection null.
                var explored = AppState.Reduce(store.State, new ExploreSpecificReportMessage("P1", "B1", "G1"));
                Assert.Null(explored.GetProject("P1").SelectedWorkspace);
            }
        }
    }
}
