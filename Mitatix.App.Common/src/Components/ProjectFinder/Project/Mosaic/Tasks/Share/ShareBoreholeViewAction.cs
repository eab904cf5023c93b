using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.Settings.Action;
using Mitatix.App.Common.Redux;

using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeViewAction" />
    /// </summary>
    public class ShareBoreholeViewAction : AsyncAction<AppState>
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(ShareBoreholeViewAction);

        #region Private Fields

        /// <summary>
        /// Defines the _shareManager
        /// </summary>
        private IShareManager _shareManager;

        /// <summary>
        /// Defines the _name
        /// </summary>
        private string _name;

        /// <summary>
        /// Defines the _itemToUpdateId
        /// </summary>
        private string _itemToUpdateId;

        /// <summary>
        /// Defines the _unsupportedProducts
        /// </summary>
        private List<string> _unsupportedProducts;

        #endregion

        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="ShareBoreholeViewAction"/> class.
        /// </summary>
        /// <param name="name">The name<see cref="string"/>.</param>
        /// <param name="itemToUpdateId">The itemToUpdateId<see cref="string"/>.</param>
        public ShareBoreholeViewAction(string name, string itemToUpdateId, IEnumerable<string> unsupportedProducts)
            : base(Type)
        {
            // Resolved at construction, so the share manager must be registered before the action
            // is created.
            this._shareManager = Mvx.Resolve<IShareManager>();
            this._name = name;
            this._itemToUpdateId = itemToUpdateId;
            // Null is treated as an empty list so the Contains checks below never throw.
            this._unsupportedProducts = unsupportedProducts?.ToList() ?? new List<string>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The Execute.
        /// </summary>
        /// <param name="dispatch">The dispatch<see cref="System.Action{Message}"/>.</param>
        /// <param name="getState">The getState<see cref="System.Func{AppState}"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Dispatched first so the busy state shows before any state lookup can throw into
                // the catch.
                dispatch(new ShareBoreholeViewStarted());

                var navigationState = getState().NavigationState;
                var projectState = AppStateSelectors.GetProject(getState(), navigationState.ProjectId);
                var boreholeState = AppStateSelectors.GetProjectIdAndBoreholeState(getState(), navigationState.BoreholeId).Item2;

                // Works on a copy so clearing layers and graphs does not alter the selected
                // workspace in state. With none selected it shares an empty workspace.
                var viewData = (projectState.SelectedWorkspace ?? WorkspaceDTO.EmptyWorkspace).Copy(); 
                var layerState = Layers.Selectors.GetLayerConfigForBorehole(getState(), navigationState.BoreholeId);
                
                // Rebuild the layers, skipping unsupported products.
                viewData.Layers.Clear();
                foreach( var layer in layerState.VisibleLayers)
                {
                    // Layers are filtered by the product's UniqueId, but graphs below by
                    // FileTypeId, so callers must pass ids of both kinds.
                    if ( this._unsupportedProducts.Contains(layer.Product.UniqueId) )
                        continue;

                    // Only visible layers are copied, so each one is written with Visible set to
                    // true.
                    viewData.Layers.Add(new WorkspaceLayer()
                    {
                        Description = layer.Description,
                        Order = layer.Order,
                        ProductId = layer.Product.ProductId,
                        Sensor = layer.Sensor,
                        Title = layer.FullTitle,
                        Opacity = layer.Opacity,
                        Visible = true,
                        HdProductId = layer.Product.HdProductId
                    });

                }

                // Rebuild the graphs, skipping unsupported products.
                viewData.Graphs.Clear();
                // Each graph is copied before editing its title and settings so the workspace in
                // state is not changed.
                foreach( var graph in (projectState.SelectedWorkspace ?? WorkspaceDTO.EmptyWorkspace).Graphs.Select( x => x.Copy()))
                {
                    if ( this._unsupportedProducts.Contains(graph.FileTypeId) )
                        continue;

                    // The title isn't set on some graphs that exist in the serverside state. 
                    // Loads the title from the borehole report/product state.
                    if( string.IsNullOrEmpty(graph.Title) )
                    {
                        // The product dictionary name wins; the borehole report is tried only when
                        // it leaves the title null.
                        if ( projectState.ProjectReportStatus.ProductDictionary?.ContainsKey(graph.FileTypeId) == true )
                            graph.Title = projectState.ProjectReportStatus.ProductDictionary[graph.FileTypeId].Name;
                        
                        if( graph.Title == null )
                        {
                            BoreholeReportType dto = boreholeState.Reports?.GetReportByProductTypeId(graph.FileTypeId);
                            // Prefers the report alias over its name; the title stays null when no
                            // report matches.
                            graph.Title = dto?.AliasName ?? dto?.Name;
                        }
                    }

                    // Server side will sometimes store true. 
                    if( graph.Settings?.FillReport == true )
                        graph.Settings.FillReport = false;

                    viewData.Graphs.Add(graph);
                }

                // Use the navigation project id.
                viewData.ProjectId = navigationState.ProjectId;

                // Access control and options are not sent with the shared view.
                viewData.AccessControl = null;

                viewData.Options = null;

                // Cleared for the client
                viewData.Title = null;
                viewData.Description = null;
                
                // A blank id means a new share is created; otherwise the existing share with that
                // id is updated.
                if (string.IsNullOrWhiteSpace(this._itemToUpdateId))
                {
                    string shareUrl = await this._shareManager.CreateShare(
                        new CreateShareRequestDto()
                        {
                            Name = this._name,
                            ProjectId = navigationState.ProjectId,
                            BoreholeId = navigationState.BoreholeId,
                            ViewData = viewData
                        });

                    dispatch(new ShareBoreholeViewSuccess(shareUrl));
                }
                else
                {
                    string shareUrl = await this._shareManager.UpdateShare(
                        new UpdateShareRequestDto()
                        {
                            _id = this._itemToUpdateId,
                            Name = _name,
                            ProjectId = navigationState.ProjectId,
                            BoreholeId = navigationState.BoreholeId,
                            ViewData = viewData
                        });

                    dispatch(new ShareBoreholeViewSuccess(shareUrl));
                }

                // Refresh the list of existing shares.
                dispatch(new RetrieveExistingSharesAction(true));
            }
            catch (System.Exception ex)
            {
                // Any exception, including from the lookups or the share call, becomes a failed
                // message rather than escaping Execute; the refresh of existing shares is then
                // skipped.
                dispatch(new ShareBoreholeViewFailed(ex));
            }
        }

        #endregion
    }
}
