/*
 * Immutable path-and-quality pair for an image, with a derived width and a load-immediately flag
 * that stays true for high quality.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Services.Image
{

    public class ImageDisplayModel : MvxNotifyPropertyChanged
    {
        private bool _loadImmediately;

        public DisplayQuality Quality { get; }

        public bool LoadImmediately  
        {
            get
            {
                return _loadImmediately;
            }
            set
            {
                if (_loadImmediately == value) { return; }
                // High quality forces the flag on, so setting false on a High model still stores
                // true.
                _loadImmediately = Quality == DisplayQuality.High || value;
                RaisePropertyChanged(() => LoadImmediately);
            }
        }

        public ImageDisplayModel(string path, DisplayQuality quality)
        {
            Path = path;
            Quality = quality;
            // The quality's numeric value is used as the width, and a quality of zero means an
            // unlimited width of double.MaxValue.
            Width = quality == 0 ? double.MaxValue : (int)quality;
            _loadImmediately = Quality == DisplayQuality.High;
        }
         
        public string Path { get; }

        public double Width { get; }

        public ImageDisplayModel WithPath(string path)
        {
            return new ImageDisplayModel(path, Quality);
        }
    }
}
