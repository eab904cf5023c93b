/*
 * Fills a list of image paths once, for the borehole chosen in the navigation state. For every box
 * and every visible overlay layer whose product the box contains, it asks the path provider for a
 * path when that box product's Normal flag is set. Once the list holds anything, Update returns at
 * once, so later state does not change it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public class TestViewModel : MvxComponent<AppState>
    {
        private ObservableCollection<string> _images = new ObservableCollection<string>();

        private IImagePathProvider _pathProvider;

        public ObservableCollection<string> Images
        {
            get => _images;
            set
            {
                if (Equals(_images, value))
                {
                    return;
                }

                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        public TestViewModel(IStore<AppState> store, IImagePathProvider pathProvider) : base(store)
        {
            _pathProvider = pathProvider;
        }

        protected override void Update(AppState state)
        {
            // A non-empty list is never rebuilt here. An empty result leaves the list empty, so a
            // later Update tries again.
            if (Images.Count() > 0)
            {
                return;
            }

            var boreholeId = state.NavigationState.BoreholeId;
            var borehole = AppStateSelectors.GetBorehole(state, boreholeId);
            // With no borehole or no boxes yet, nothing is added and a later Update can retry.
            if (borehole == null)
            {
                return;
            }
            if (borehole.Boxes == null)
            {
                return;
            }

            var visibleLayers = state.OverlayState.VisibleLayers;
            // Paths follow the order of the Boxes values and then the order of the visible layers.
            // A box matching several layers adds one path per layer.
            foreach (var box in borehole.Boxes.Values)
            {
                foreach (var layer in visibleLayers)
                {
                    if (box.BoxProducts.ContainsKey(layer.Product.UniqueId))
                    {
                        var boxProduct = box.BoxProducts[layer.Product.UniqueId];
                        if (boxProduct.Normal)
                        {
                            var image = _pathProvider.NormalPath(box._id, boxProduct);
                            Images.Add(image);
                        }
                    }
                }
            }
        }
    }
}
