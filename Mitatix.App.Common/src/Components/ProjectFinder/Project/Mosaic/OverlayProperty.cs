/*
 * Exposes one overlay flag held in a static field, so every instance reads the same value;
 * constructing an instance repoints the static UpdateAction at that instance's setter, which
 * raises change notification.
 */
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public class OverlayProperty : MvxNotifyPropertyChanged
    {
        public OverlayProperty()
        {
            UpdateAction = b => { OverlayImages = b; };
        }

        private static bool _overlay;

        public bool OverlayImages
        {
            get { return _overlay; }
            set 
            { 
                _overlay = value;
                RaisePropertyChanged(() => OverlayImages);
            }
        }

        /// <summary>
        /// Until an instance is constructed, this sets the field without notification.
        /// </summary>
        public static System.Action<bool> UpdateAction = val => { _overlay = val; };
    }
}
