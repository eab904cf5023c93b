/*
 * Starts rotating every box of one borehole by the same angle. It first reports the borehole and
 * its box count, then dispatches one box rotation per box with the new angle wrapped, and finally
 * asks the UI dispatcher to load and show the progress dialog. The boxes are captured when the
 * action is built, so the set that gets rotated is the one the borehole had at that moment. The
 * dialog reads its progress from the state that the dispatched messages update, and it is shown
 * through the component passed in as vm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Actions
{
    public class RotateBoreholeAction<T> : AsyncAction<AppState>
    {
        public const string Type = "RotateBoreholeAction";

        private readonly IMvxViewModelLoader _loader;

        private readonly System.Windows.Threading.Dispatcher _dispatcher;

        private readonly MvxComponent<T> _vm;

        /// <summary>
        /// A list copy of the borehole's boxes taken in the constructor; later changes to the
        /// borehole's dictionary do not change which boxes get rotated.
        /// </summary>
        private readonly IEnumerable<BoxState> _boxesToRotate;

        public string BoreholeId { get; }

        public string BoreholeName { get; }

        public int BoxCount { get; }

        public int Rotate { get; }

        public RotateBoreholeAction(
            MvxComponent<T> vm,
            IMvxViewModelLoader loader,
            System.Windows.Threading.Dispatcher dispatcher,
            BoreholeState boreholeState,
            int rotation) : base(Type)
        {
            this._vm = vm;
            this._loader = loader;
            this._dispatcher = dispatcher;
            this.BoreholeId = boreholeState._id;
            this.BoreholeName = boreholeState.Name;
            this.BoxCount = boreholeState.Boxes.Count;
            this._boxesToRotate = boreholeState.Boxes.Values.ToList();
            this.Rotate = rotation;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Dispatched before any box request so the reducer resets its counters and box entries
            // for this borehole first.
            dispatch(new Messages.BoreholeRotationStartedMessage(this.BoreholeId, this.BoreholeName, this.BoxCount));

            foreach (var box in this._boxesToRotate)
            {
                // Example: a box at 90 rotated by 180 gives 270, which becomes -90; a box at -90
                // rotated by -90 gives -180, which becomes 180.
                var rotation = box.Rotation + this.Rotate;

                if (rotation > 180)
                {
                    rotation -= 360;
                }

                if (rotation < -90)
                {
                    rotation += 360;
                }

                dispatch(ActionCreator.RotateBox(box, rotation));
            }

            // Opening the dialog has to happen on the UI dispatcher. Box requests are already
            // dispatched by then, so the dialog may open partway through the run. BeginInvoke is
            // the form that Mono implements (it has no InvokeAsync).
            this._dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                    {
                        RotateBoreholeViewModel vm =
                            this._loader.LoadViewModel(
                                new MvxViewModelRequest(typeof(RotateBoreholeViewModel), new MvxBundle(), null),
                                null) as RotateBoreholeViewModel;

                        // If the loader returns something that isn't a RotateBoreholeViewModel, no
                        // dialog is shown, but the box rotations already dispatched still proceed.
                        if (vm == null)
                        {
                            return;
                        }

                        this._vm.ShowDialog(vm);
                    }));
        }
    }
}
