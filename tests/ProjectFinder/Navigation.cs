/*
 * Records navigation for tests. Register puts one instance into the Mvx container and returns it,
 * so a test can read back what view models asked to show or close. Navigate queues each request
 * and returns null, and Close queues each view model.
 */
using System.Collections.Concurrent;
using System.Linq;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>A navigation service that records what view models ask to show and close, and shows nothing.</summary>
    internal sealed class Navigation : IMvxNavigationService
    {
        public ConcurrentQueue<MvxViewModelRequest> Shown { get; } = new ConcurrentQueue<MvxViewModelRequest>();

        public ConcurrentQueue<IMvxViewModel> Closed { get; } = new ConcurrentQueue<IMvxViewModel>();

        public static Navigation Register()
        {
            var navigation = new Navigation();
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => navigation);
            return navigation;
        }

        /// <summary>
        /// True only when exactly one request was recorded and its view model type is T.
        /// </summary>
        public bool ShowedOnly<T>() => Shown.Count == 1 && Shown.Single().ViewModelType == typeof(T);

        public IMvxViewModel Navigate(MvxViewModelRequest request)
        {
            Shown.Enqueue(request);
            return null;
        }

        public void Close(IMvxViewModel viewModel) => Closed.Enqueue(viewModel);

        public void ChangePresentation(MvxPresentationHint hint) { }
    }
}
