// Stand-in for MvvmCross's navigation (MvvmCross is not served by any registry here). View
// models' ShowViewModel, Close and ChangePresentation and the app start come here. There are no
// views: navigating loads the view model (IMvxViewModelLoader: IoC construction, Init, Start,
// Initialize) and hands it to the registered MvxViewPresenter, which records and prints it.
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Core.Navigation
{
    public interface IMvxNavigationService
    {
        /// <summary>Loads the requested view model, shows it and returns it.</summary>
        IMvxViewModel Navigate(MvxViewModelRequest request);

        void Close(IMvxViewModel viewModel);

        void ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader _loader;
        private readonly MvxViewPresenter _presenter;

        public MvxNavigationService(IMvxViewModelLoader loader, MvxViewPresenter presenter)
        {
            _loader = loader;
            _presenter = presenter;
        }

        public IMvxViewModel Navigate(MvxViewModelRequest request)
        {
            var viewModel = _loader.LoadViewModel(request, null);
            _presenter.Show(viewModel, request);
            return viewModel;
        }

        public void Close(IMvxViewModel viewModel)
        {
            _presenter.Close(viewModel);
        }

        public void ChangePresentation(MvxPresentationHint hint)
        {
            _presenter.ChangePresentation(hint);
        }
    }
}
