using System.Linq;
using System.Threading;
using System.Windows.Threading;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking.BoxRotation;
using Mitatix.App.Common.Components.Masking.BoxRotation.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>Rotating every box of a borehole, as the mask selector's rotate commands ask for it.</summary>
    public class BoxRotationTests
    {
        /// <summary>
        /// Each box's turned orientation (a box stands at -90 until its metadata says otherwise)
        /// is sent and kept in its state, and the progress dialog opens on the UI dispatcher.
        /// </summary>
        [Fact]
        public void RotatingABoreholeTurnsEachBoxAndShowsTheProgress()
        {
            using (var service = new Loopback())
            {
                service.Reply(200);
                service.Reply(200);
                var presenter = new MvxViewPresenter();
                var loader = new MvxViewModelLoader();
                Mvx.LazyConstructAndRegisterSingleton<IBoxMetaDataReadModel>(() => new MicroServiceBoxMetaDataReadModel(service.Client()));
                Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(loader, presenter));
                var borehole = Borehole().WithBoxes("x1", "x2");
                foreach (var box in borehole.Boxes.Values)
                    box.Dimensions = new ImageDimensions { Width = 400, Height = 100 };
                var store = new MosaicStore(With(borehole).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"));
                Mvx.LazyConstructAndRegisterSingleton<IStore<AppState>>(() => store.Store);

                store.Dispatch(new RotateBoreholeAction<AppState>(new Selector(store.Store), loader, Dispatcher.CurrentDispatcher, borehole, 90));
                store.PumpUntil(() => presenter.Hints.Any() && borehole.Boxes.Values.All(b => b.Rotation == 0));

                Assert.Equal(new[] { "PUT /boxmetadata/v1/box/x1/imageOrientation", "PUT /boxmetadata/v1/box/x2/imageOrientation" },
                    service.Requests.Select(r => r.Item1).OrderBy(p => p));
                Assert.All(service.Requests, r => Assert.Contains("\"imageOrientation\": 0", r.Item3));
                Assert.All(borehole.Boxes.Values, b => Assert.Equal(0, b.Rotation));
                Assert.IsType<RotateBoreholeViewModel>(Assert.IsType<MvxDialogHint>(Assert.Single(presenter.Hints)).ViewModelToPresent);
            }
        }

        /// <summary>
        /// The dialog's first update comes before the rotation's start is reduced:
        /// it stays open and shows the rotation once the rotation is in state.
        /// </summary>
        [Fact]
        public void ADialogOpenedBeforeTheRotationIsInStateWaitsForIt()
        {
            using (var service = new Loopback())
            {
                service.Reply(200);
                var presenter = new ShellPresenter();
                var loader = new MvxViewModelLoader();
                Mvx.LazyConstructAndRegisterSingleton<IBoxMetaDataReadModel>(() => new MicroServiceBoxMetaDataReadModel(service.Client()));
                Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(loader, presenter));
                var borehole = Borehole().WithBoxes("x1");
                borehole.Boxes.Values.Single().Dimensions = new ImageDimensions { Width = 400, Height = 100 };
                var store = new MosaicStore(With(borehole).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"));
                Mvx.LazyConstructAndRegisterSingleton<IStore<AppState>>(() => store.Store);

                // Run as the async middleware runs it; the messages it dispatches wait on the
                // store's scheduler while the dispatcher, pumped first, opens the dialog.
                new RotateBoreholeAction<AppState>(new Selector(store.Store), loader, Dispatcher.CurrentDispatcher, borehole, 90)
                    .Execute(store.Store.Dispatch, () => store.State, CancellationToken.None);
                store.PumpUntil(() => presenter.Hints.Any());
                var dialog = Assert.IsType<RotateBoreholeViewModel>(Assert.IsType<MvxDialogHint>(Assert.Single(presenter.Hints)).ViewModelToPresent);
                store.PumpUntil(() => dialog.BoxRotations.Count == 1);

                Assert.DoesNotContain(dialog, presenter.Closed);
                Assert.Equal("Rotating boxes in " + borehole.Name, dialog.Title);
                Assert.Single(dialog.BoxRotations);
            }
        }

        private sealed class Selector : MvxComponent<AppState>
        {
            public Selector(IStore<AppState> store) : base(store) { }
            protected override void Update(AppState state) { }
        }
    }
}
