/*
 * Runs the workspace-management and share view models against a store and a loopback service that
 * answers routed requests with canned bodies. The workspace is deleted first, and the test waits
 * until the store shows no selection. Only then is the share dialog opened, named and executed,
 * and the body of the share POST is read back from the loopback's request log.
 */
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Workspace;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.ProjectFinder.Workspaces;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Sharing the open borehole's view from its share dialog (ShareBoreholeViewAction).</summary>
    public class ShareTests
    {
        /// <summary>With no default to fall back on, deleting the selected workspace leaves none selected: the view is shared as an empty workspace.</summary>
        [Fact]
        public void AViewIsSharedAfterTheSelectedWorkspaceIsDeleted()
        {
            using (var service = new Loopback().Register())
            {
                // Each route pairs a method and path with a fixed reply body; the share list is
                // answered as empty.
                service.Route("DELETE /clientresources/v1/project/P1/workspace/W1", "{}")
                    .Route("POST /clientresources/v1/shares", "{\"shareUrl\":\"com.ralletec.mitatix://projectId/P1/boreholeId/B1\"}")
                    .Route("GET /clientresources/v1/shares", "[]");
                // Built lazily, so the request interface is resolved on first use, after the
                // loopback has been registered above.
                Mvx.LazyConstructAndRegisterSingleton<IShareManager>(() => new DefaultShareManager(Mvx.Resolve<IMicroServiceRequestInterface>()));
                Navigation.Register();
                var logging = Workspace("W1", "Logging", Layer("b", 1));
                var store = AppStore.Finder(OpenBorehole(logging));
                Select(store, logging);
                store.WaitFor(s => s.GetProject("P1").SelectedWorkspace._id == "W1", "W1 selected");
                var manage = new ManageWorkspaceViewModel(store.Store, Mvx.Resolve<IWorkspaceWriteModel>());
                manage.OnResume();
                manage.DeleteCommand.Execute(null);
                // Waiting here orders the share after the delete has reached the store.
                store.WaitFor(s => s.GetProject("P1").SelectedWorkspace == null, "the delete");

                var share = new ShareBoreholeViewModel(store.Store, null, Mvx.Resolve<IWebViewUnsupportedProducts>());
                share.OnResume();
                share.Name = "Core photos";
                share.ShareCommand.Execute(null);

                store.WaitFor(s => s.ComponentState.ShareBoreholeState.HasShared, "the share");
                // Item1 is the method and path and Item3 the body; the posted view is not marked
                // default and still lists layer b from the deleted workspace.
                Assert.Contains("\"ViewData\":{\"ProjectId\":\"P1\",\"IsDefault\":false,\"Layers\":[{\"UniqueId\":\"b_2\"", service.Requests.Single(r => r.Item1 == "POST /clientresources/v1/shares").Item3);
            }
        }
    }
}
