using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Mitatix.Tests.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class MaskEditingTests
    {
        /// <summary>
        /// A tray in the mask editing selector whose images have loaded shows them: in box-mask
        /// mode its photograph (a layer without an overlay), in core-mask mode photograph and mask.
        /// </summary>
        [Theory]
        [InlineData(NavigationState.EditingState.BoxMaskEditing)]
        [InlineData(NavigationState.EditingState.CoreMaskEditing)]
        public void ATrayWhoseImagesLoadedShowsThem(NavigationState.EditingState editing)
        {
            var (_, tray) = OpenTray(editing);

            Assert.NotNull(Assert.Single(tray.BoxLayers).ImageUri);
            Assert.Equal((false, null), (tray.Loader.IsLoading, tray.Loader.ErrorMessage));
        }

        /// <summary>
        /// Opening box-mask editing for a borehole whose QA/QC was never fetched reads that state
        /// without writing it: view models update on the main thread, while the reducers write the
        /// QA/QC dictionaries on the store's scheduler.
        /// </summary>
        [Fact]
        public void OpeningATrayLeavesTheQaqcStateUnwritten()
        {
            var (store, _) = OpenTray(NavigationState.EditingState.BoxMaskEditing);

            Assert.Empty(store.State.MaskingState.QualityAssurance.QAQCMetaData);
        }

        /// <summary>
        /// Trays built while the selector's width stays in one quality band (here Medium, set
        /// before the trays are) show at that quality once on screen.
        /// </summary>
        [Fact]
        public void TraysBuiltWithinTheWidthsBandShowAtItsQuality()
        {
            var editing = NavigationState.EditingState.BoxMaskEditing;
            // The shell's registrations build the selector's side panel; the trays read this store.
            using (new Shell())
            {
                var store = TrayStore(editing);
                Shell.Register<IStore<AppState>>(store.Store);
                Shell.Register<IImagePathProvider>(PathProvider(store));
                Shell.Register<ICoreMaskImageService>(new CoreMaskImageService());
                var selector = new TrayMaskEditingSelectorViewModel(store.Store, Mvx.Resolve<IMvxViewModelLoader>(), null, null, null) { Width = 408 };

                selector.OnResume();
                var tray = Assert.Single(selector.Boxes);
                tray.IsVisible = true;
                LoadImages(store, editing, () => tray.Image.BoxLayers.Any(x => x.ImageUri != null));

                Assert.Equal(DisplayQuality.Medium, tray.Image.BoxLayers.Single().Image.Quality);
            }
        }

        private static MosaicStore TrayStore(NavigationState.EditingState editing) =>
            new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("331"), Product("35"))))
                .WithBoxes("x1")).Navigated(editing: editing), new MaskingLayerConfigurationMiddleware());

        internal static DefaultPathProvider PathProvider(MosaicStore store) =>
            new DefaultPathProvider("cache", new MemoryImageDownloader(), new NoUpdates(), store.Store);

        /// <summary>Opens tray x1 of a borehole in the given editing mode and loads its images.</summary>
        private static (MosaicStore, TrayMaskEditingImageViewModel) OpenTray(NavigationState.EditingState editing)
        {
            var store = TrayStore(editing);
            var tray = new TrayMaskEditingImageViewModel(store.Store, PathProvider(store), null, null);
            tray.Init(ProjectId, BoreholeId, "x1");
            tray.OnResume();

            LoadImages(store, editing, () => tray.BoxLayers.Any(x => x.ImageUri != null));
            return (store, tray);
        }

        /// <summary>Starts the editing mode on tray x1's borehole and downloads the tray's images.</summary>
        private static void LoadImages(MosaicStore store, NavigationState.EditingState editing, Func<bool> loaded)
        {
            store.Dispatch(new SelectTrayMaskEditing(ProjectId, BoreholeId, editing));
            foreach (var product in new[] { Product("331"), Product("35") })
            {
                var job = new DownloadNormalImage(product, new MemoryImageDownloader(), "x1");
                job.RunActivity(CancellationToken.None).Wait();
                store.Dispatch(new BoxDownloadJobCompleted(ProjectId, BoreholeId, "x1", job));
            }

            store.PumpUntil(loaded);
        }

        /// <summary>The cached images are taken as fresh.</summary>
        private sealed class NoUpdates : IUpdateStaleFiles
        {
            public Task UpdateFile(string url, DateTime dateModified, Action onStart = null, Action<DateTime> onUpdate = null,
                Action onRemove = null, Action onDone = null, Action<Exception> onFail = null, bool force = false) => Task.CompletedTask;
        }
    }
}
