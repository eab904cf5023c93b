// Stand-in for MvvmCross's view model base (MvvmCross is not served by any registry here), written
// from Mitatix.App.Common's view models: the lifecycle methods they override (Start, Initialize, ViewDisappeared)
// and the navigation calls they make (ShowViewModel, Close, ChangePresentation), which go to the
// registered IMvxNavigationService.
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModel
    {
        void Start();

        Task Initialize();

        void ViewDisappeared();
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        /// <summary>Run by the loader after the Init methods.</summary>
        public virtual void Start()
        {
        }

        /// <summary>Run by the loader after Start; the loader does not wait for the task.</summary>
        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>Run by the presenter when the view model is closed.</summary>
        public virtual void ViewDisappeared()
        {
        }

        /// <summary>
        /// Loads TViewModel and shows it. The parameters are an MvxBundle, or an object whose
        /// public properties become the bundle's entries; they reach the new view model's Init
        /// methods. A presentation bundle goes to the presenter with the request.
        /// </summary>
        protected void ShowViewModel<TViewModel>(object parameterValuesObject = null, MvxBundle presentationBundle = null) where TViewModel : IMvxViewModel
        {
            var parameters = MvxBundleConversion.ToBundle(parameterValuesObject);
            Mvx.Resolve<IMvxNavigationService>().Navigate(new MvxViewModelRequest(typeof(TViewModel), parameters, presentationBundle));
        }

        protected void Close(IMvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxNavigationService>().Close(viewModel);
        }

        protected void ChangePresentation(MvxPresentationHint hint)
        {
            Mvx.Resolve<IMvxNavigationService>().ChangePresentation(hint);
        }
    }
}
