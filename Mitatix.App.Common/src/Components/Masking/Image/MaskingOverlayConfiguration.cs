/*
 * Keeps a mask choice and a whole-percent opacity in step with a MaskedConfiguredLayer, writing
 * each change through to the layer and raising change notifications. Both values are read from the
 * layer once in the constructor. After that, the fields answer reads, and the setters do nothing
 * when given the current value.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.Masking.Image
{
    /// <summary>
    /// Binds mask choice and mask opacity, kept in whole percent, to a MaskedConfiguredLayer.
    /// </summary>
    public class MaskingOverlayConfiguration : OverlayConfiguration
    {
        private readonly MaskedConfiguredLayer _configuredLayer;
        /// <summary>
        /// Whole-percent value; the setter does not clamp, so 150 would write 1.5 to the layer.
        /// </summary>
        private int _opacity;
        private ImageProductSubSection _product;

        public MaskingOverlayConfiguration(MaskedConfiguredLayer configuredLayer,
            IEnumerable<ImageProductSubSection> alternativeImageProducts,
            IDispatcher dispatcher, IImageExporter imageExporter)
            : base(configuredLayer, alternativeImageProducts, dispatcher, imageExporter)
        {
            _configuredLayer = configuredLayer;
            // Fraction back to percent, truncated: 0.6 gives 60, 0.555 gives 55.
            _opacity = (int)(_configuredLayer.OverlayOpacity * 100);
            _product = _configuredLayer.Overlay;
        }

        public ImageProductSubSection Mask
        {
            get { return _product; }
            set
            {
                // The static Equals also copes with null on either side, so clearing an already
                // empty mask does nothing.
                if (Equals(_product, value)) return;
                _product = value;
                _configuredLayer.Overlay = value;
                // HasMask is derived from Mask, so it has to be notified whenever the mask
                // changes, including to or from null.
                RaisePropertyChanged(() => HasMask);
                RaisePropertyChanged(() => Mask);
                RaisePropertyChanged(() => Mask);
            }
        }

        public int MaskOpacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                if (_opacity == value)
                {
                    return;
                }
                _opacity = value;
                RaisePropertyChanged(() => MaskOpacity);
                // Writes back as a fraction, so 75 becomes 0.75 on the layer.
                _configuredLayer.OverlayOpacity = _opacity / 100.0;
                // Opacity is raised after the layer write, so listeners of either property are
                // told of the change.
                RaisePropertyChanged(() => Opacity);
            }
        }

        public bool HasMask
        {
            get
            {
                return (Mask != null);
            }
        }
    }
}
