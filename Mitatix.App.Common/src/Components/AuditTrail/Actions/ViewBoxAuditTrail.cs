/*
 * Opens the audit trail dialog for one box. When executed, it queues work on the UI dispatcher.
 * That work builds a BoxAuditTrailViewModel through the MvvmCross loader, passing the box id in a
 * bundle, and asks the owning component to show it as a dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.AuditTrail.Actions
{
    public class ViewBoxAuditTrail<T> : AsyncAction<AppState>
    {
        public new const string Type = "ViewBoxAuditTrail";

        private readonly IMvxViewModelLoader _loader;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Component that hosts the dialog; T is only its state type and plays no other part here.
        /// </summary>
        private readonly MvxComponent<T> _vm;
        private readonly string _boxId;

        public ViewBoxAuditTrail(MvxComponent<T> vm, IMvxViewModelLoader loader, Dispatcher dispatcher, string boxId) : base(Type)
        {
            _vm = vm;
            _loader = loader;
            _dispatcher = dispatcher;
            _boxId = boxId;
        }

        /// <summary>
        /// Nothing is awaited, so the returned task completes as soon as the work is queued, before
        /// the view model is loaded or the dialog appears.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Loading a view model and showing a dialog must run on the UI thread, so both go
            // through the WPF dispatcher. BeginInvoke is the form that Mono implements (it has no
            // InvokeAsync).
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The bundle key "boxId" matches the parameter name of
                // BoxAuditTrailViewModel.Init(string boxId), which is how MvvmCross hands the
                // value to Init.
                var viewModelRequest = new MvxViewModelRequest(
                    typeof(BoxAuditTrailViewModel),
                    new MvxBundle(
                        new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"boxId", _boxId}
                        }), null);

                var boxAuditTrailViewModel = _loader.LoadViewModel(viewModelRequest, null) as BoxAuditTrailViewModel;
                // If the loader yields null or another view model type, no dialog is shown and
                // nothing is reported.
                if (boxAuditTrailViewModel == null) { return; }
                _vm.ShowDialog(boxAuditTrailViewModel);
            }));
        }
    }
}
