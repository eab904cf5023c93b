/*
 * Keeps the size and rotation of the container that a box layer is drawn in, and tells bound views
 * when they change through the base class's RaisePropertyChanged. UpdateContainerDimensions is the
 * only public way in, since every setter here is private. Each setter raises its notification only
 * when the value really changes.
 */
using System.Linq.Expressions;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public class BoxLayerWithDimentions : BoxLayer
    {
        /// <summary>
        /// Stores all four values in one call. Rotation is then announced again at the end even
        /// when it did not change, so views that depend on rotation recompute after a size-only
        /// update.
        /// </summary>
        public void UpdateContainerDimensions(double height, double width, double aspectRatio, int rotation)
        {
            ContainerWidth = width;
            ContainerHeight = height;
            _aspectRatio = aspectRatio;

            // The int rotation is compared with the double field. For example, 90 against 90.0
            // counts as equal and skips the setter.
            if (Rotation != rotation)
            {
                Rotation = rotation;
            }

            RaisePropertyChanged(() => Rotation);
        }

        double _aspectRatio;
        double _containerWidth;

        public double ContainerWidth
        {
            get { return _containerWidth; }
            private set
            {
                // Uses exact double equality, so an identical size raises no notification.
                if (_containerWidth == value) return;
                _containerWidth = value;
                RaisePropertyChanged(() => ContainerWidth);
                RaisePropertyChanged(() => ContainerWidth);
            }
        }
        
        private double _rotation;
        public double Rotation
        {
            get { return _rotation; }
            private set
            {
                if (_rotation == value) return;
                _rotation = value;
                RaisePropertyChanged(() => Rotation);
            }
        }
        
        double _containerHeight;

        public double ContainerHeight
        {
            get { return _containerHeight; }
            private set
            {
                if (_containerHeight == value) return;
                _containerHeight = value;
                RaisePropertyChanged(() => ContainerHeight);
                RaisePropertyChanged(() => ContainerHeight);
            }
        }
    }
}
