/*
 * Maintains the legend entries for a boundary view. A data provider is created from Config,
 * ProjectId and BoreholeId whenever any of them changes. Each store update refreshes that provider
 * and adds a SchemaDisplayItem for each boundary title not yet listed. It then highlights the
 * entry whose Id matches the item under the pointer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.BoundaryData.ViewModels
{
    public class BoundaryLegendViewModel : MvxComponent<AppState>
    {
        private readonly IBoundaryDataProviderFactory _providerFactory;
        private IBoundaryDataProvider _provider;

        /// <summary>
        /// Only the initializer assigns this collection; the items are cleared and added in place.
        /// </summary>
        public ObservableCollection<SchemaDisplayItem> SchemaItems
        {
            get { return _schemaItems; }
            private set
            {
                if (Equals(_schemaItems, value)) { return; }
                _schemaItems = value;
                RaisePropertyChanged(() => SchemaItems);
            }
        }
        private ObservableCollection<SchemaDisplayItem> _schemaItems = new ObservableCollection<SchemaDisplayItem>();

        public BoundaryLegendViewModel(IStore<AppState> store, IBoundaryDataProviderFactory providerFactory)
            : base(store)
        {
            _providerFactory = providerFactory;
        }

        public BoundaryViewConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                if (_config == value) { return; }

                _config = value;

                // A changed config rebuilds the provider.
                RaisePropertyChanged("Config");
                InitializeProvider();
            }
        }

        /// <summary>
        /// A new GUID for each provider forms part of the DidChange key, so a fresh provider's
        /// change date is tracked under its own key rather than the previous provider's.
        /// </summary>
        private string _providerRandomId;
        private BoundaryViewConfig _config;

        private string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (_projectId == value) { return; }

                _projectId = value;

                RaisePropertyChanged("ProjectId");
                InitializeProvider();
            }
        }
        private string _projectId;

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (_boreholeId == value) { return; }

                _boreholeId = value;

                RaisePropertyChanged("BoreholeId");
                InitializeProvider();
            }
        }
        private string _boreholeId;

        /// <summary>
        /// Drops the old provider first, so incomplete inputs leave none. In that case the method
        /// returns before the legend is cleared, and the existing items stay.
        /// </summary>
        private void InitializeProvider()
        {
            if (_provider != null)
            {
                _provider = null;
            }

            if (Config == null || string.IsNullOrWhiteSpace(BoreholeId) || string.IsNullOrWhiteSpace(ProjectId))
            {
                return;
            }

            _providerRandomId = Guid.NewGuid().ToString();

            // The factory may return null. Update then stops at its provider check and the legend
            // stays empty.
            _provider = _providerFactory.GetProvider(Config, ProjectId, BoreholeId);

            // clear the obsolete items, they will be soon replaced
            SchemaItems.Clear();

            if (_provider != null)
            {
                // Lets the provider open dialogs through this component.
                _provider.ShowDialogAction = ShowDialog;
            }
        }

        protected override void Update(AppState state)
        {
            // ProjectId is set before BoreholeId. When both change, the provider is built twice,
            // first with the old borehole id.
            ProjectId = state.NavigationState.ProjectId;
            BoreholeId = state.NavigationState.BoreholeId;

            if (BoreholeId == null || ProjectId == null) { return; }
            if (_provider == null) { return; }

            _provider.Refresh();

            if (!_provider.HasData) { return; }


            var dataChangedUpdate = DidChange(_provider.ChangedDate, "dataChanged" + _providerRandomId);
            if (dataChangedUpdate)
            {
                foreach (var boundary in _provider.Boundaries)
                {
                    // Entries are matched by title, so boundaries sharing a title produce one
                    // entry. Items are only added here; removal happens only through the clear on
                    // provider change.
                    var exists = SchemaItems.Any(x => x.Title == boundary.Title);
                    if (exists) { continue; }

                    var item = new SchemaDisplayItem(boundary);
                    SchemaItems.Add(item);
                }
            }

            // This key is not tied to the provider, so pointer changes are tracked across provider
            // rebuilds.
            var hoverUpdate = DidChange(state.ComponentState.PointerState.ChangedDate, "hoverChanged");
            if (hoverUpdate || dataChangedUpdate)
            {
                // If the pointer has no CrossReportDisplayItem for this product, hover is null and
                // every entry is unhighlighted. For example, a hover SchemaId of "A" highlights
                // only the entry with Id "A".
                var hover = state.ComponentState.PointerState.GetItemForProduct(Config.UniqueId) as CrossReportDisplayItem;
                foreach (var item in SchemaItems)
                {
                    item.IsHighlighting = item.Id == hover?.SchemaId;
                }
            }
        }
    }
}
