/*
 * Observable holder for a cached box layer. Setting Layer notifies only when the new value is not
 * Equal to the current one, and ChangeDisplayQuality replaces the layer with its WithQuality
 * result through that setter.
 */
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class LayerHolder : MvxNotifyPropertyChanged
    {
        private CachedBoxLayer _layer;

        public CachedBoxLayer Layer
        {
            get { return _layer; }
            set
            {
                if (Equals(_layer, value))
                    return;

                _layer = value;
                RaisePropertyChanged(() => Layer);
            }
        }

        public void ChangeDisplayQuality(DisplayQuality displayQuality)
        {
            Layer = Layer.WithQuality(displayQuality);
        }
    }
}
