// Stand-in for an MvvmCross view presenter (MvvmCross is not served by any registry here). There
// are no views: it records each view model shown (with its request), each one closed and each
// presentation hint, in order, and prints a line for each. Its methods are virtual, so the start
// can add what the desktop shell's views did when shown or closed.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Core.Navigation
{
    public class MvxViewPresenter
    {
        private readonly object _lock = new object();
        private readonly List<KeyValuePair<IMvxViewModel, MvxViewModelRequest>> _shown = new List<KeyValuePair<IMvxViewModel, MvxViewModelRequest>>();
        private readonly List<IMvxViewModel> _closed = new List<IMvxViewModel>();
        private readonly List<MvxPresentationHint> _hints = new List<MvxPresentationHint>();

        /// <summary>Every view model shown so far, with the request that showed it, oldest first.</summary>
        public IReadOnlyList<KeyValuePair<IMvxViewModel, MvxViewModelRequest>> Shown
        {
            get { lock (_lock) return _shown.ToList(); }
        }

        /// <summary>Every view model closed so far, oldest first.</summary>
        public IReadOnlyList<IMvxViewModel> Closed
        {
            get { lock (_lock) return _closed.ToList(); }
        }

        /// <summary>Every presentation hint received so far, oldest first.</summary>
        public IReadOnlyList<MvxPresentationHint> Hints
        {
            get { lock (_lock) return _hints.ToList(); }
        }

        public virtual void Show(IMvxViewModel viewModel, MvxViewModelRequest request)
        {
            lock (_lock) _shown.Add(new KeyValuePair<IMvxViewModel, MvxViewModelRequest>(viewModel, request));
            var parameters = string.Join(", ", request.ParameterValues.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"[presenter] show {viewModel.GetType().Name}({parameters})");
        }

        /// <summary>Records the close and tells the view model that its view disappeared.</summary>
        public virtual void Close(IMvxViewModel viewModel)
        {
            lock (_lock) _closed.Add(viewModel);
            Console.WriteLine($"[presenter] close {viewModel.GetType().Name}");
            viewModel.ViewDisappeared();
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            lock (_lock) _hints.Add(hint);
            Console.WriteLine($"[presenter] hint {hint.GetType().Name}");
        }
    }
}
