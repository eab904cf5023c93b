/*
 * Holds the image shown for one layer as a bindable ImageDisplayModel and replaces that model
 * whenever its path or quality changes. Setting ImageUri keeps the current quality and swaps the
 * path, and SetImageQuality keeps the path and swaps the quality, so either value can change in
 * any order without losing the other.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Services.Image
{
    public class BoxLayer:MvxNotifyPropertyChanged
    {
        private string _imageUri;
        private ConfiguredLayer _forConfiguredLayer;
        public string ImageUri
        {
            get { return _imageUri; }
            set
            {
                if (_imageUri == value){return;}
                _imageUri = value;
                RaisePropertyChanged(() => ImageUri);
                // The model's path is read-only, so a new model is built from the current one,
                // carrying its quality over.
                Image = Image.WithPath(_imageUri);
            }
        }

        public ConfiguredLayer ForConfiguredLayer
        {
            get { return _forConfiguredLayer; }
            set
            {
                if (Equals(_forConfiguredLayer, value)){return;}
                _forConfiguredLayer = value;
                RaisePropertyChanged(() => ForConfiguredLayer);
                RaisePropertyChanged(() => ForConfiguredLayer);
            }
        }

        public ImageDisplayModel Image
        {
            get { return _imageDisplayModel; }
            private set
            {
                if (Equals(_imageDisplayModel, value)){return;}
                _imageDisplayModel = value;
                RaisePropertyChanged(() => Image);
                RaisePropertyChanged(() => Image);
            }
        }

        /// <summary>
        /// Starts with a null path, so a quality chosen before any URI arrives is kept once
        /// ImageUri is set.
        /// </summary>
        private ImageDisplayModel _imageDisplayModel = new ImageDisplayModel(null, DisplayQuality.None);

        public virtual void SetImageQuality(DisplayQuality displayQuality)
        {
            // A configured layer without a product blocks quality changes, while having no
            // configured layer at all does not.
            if (_forConfiguredLayer != null && _forConfiguredLayer.Product == null)
                return;
            if (Image.Quality == displayQuality)
                return;

            Image = new ImageDisplayModel(Image.Path, displayQuality);
        }
    }
}
