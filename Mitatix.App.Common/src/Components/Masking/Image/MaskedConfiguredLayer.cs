/*
 * Extends a configured image layer with an optional overlay subsection, an overlay opacity and a
 * count of overlay loads in progress. Setting the count raises change notification for
 * IsLoadingOverlay on the main thread, so bindings can show the loading state.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.Masking.Image
{
    public class MaskedConfiguredLayer : ConfiguredLayer
    {
        private int _loadCount = 0;
        private double _opacity;

        public MaskedConfiguredLayer(ImageProductSubSection product, ImageProductSubSection overlay, double opacity, int order)
            : base(product, opacity, order)
        {
            Overlay = overlay;
            // The overlay opacity is the layer opacity divided by 100, so 50 becomes 0.5, while
            // the base constructor receives the unscaled value.
            OverlayOpacity = opacity / 100.0;
        }

        public MaskedConfiguredLayer(ImageProductSubSection product, double opacity, int order)
            : base(product, opacity, order)
        {
            // Without an overlay, HasOverlay is false and the overlay opacity is zero.
            Overlay = null;
            OverlayOpacity = 0.0;
        }

        public ImageProductSubSection Overlay { get; set; }
        public bool HasOverlay
        {
            get
            {
                return (Overlay != null);
            }
        }

        public double OverlayOpacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                _opacity = value;
                RaisePropertyChanged(() => OverlayOpacity);
            }
        }

        public int OverlayLoadCount
        {
            get
            {
                return _loadCount;
            }
            set
            {
                _loadCount = value;
                // Only IsLoadingOverlay is notified here; OverlayLoadCount itself raises no change
                // notification.
                Dispatcher.RequestMainThreadAction(() =>
                {
                    RaisePropertyChanged(() => IsLoadingOverlay);
                }, true);
            }
        }

        public bool IsLoadingOverlay
        {
            get
            {
                return (_loadCount > 0);
            }
        }
    }
}
