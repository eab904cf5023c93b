using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Services.Caching;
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

        /// <summary>Opens tray x1 of a borehole in the given editing mode and loads its images.</summary>
        private static (MosaicStore, TrayMaskEditingImageViewModel) OpenTray(NavigationState.EditingState editing)
        {
            var store = new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("331"), Product("35"))))
                .WithBoxes("x1")).Navigated(editing: editing), new MaskingLayerConfigurationMiddleware());
            var tray = new TrayMaskEditingImageViewModel(store.Store, new DefaultPathProvider("cache", new MemoryImageDownloader(), new NoUpdates(), store.Store), null, null);
            tray.Init(ProjectId, BoreholeId, "x1");
            tray.OnResume();

            store.Dispatch(new SelectTrayMaskEditing(ProjectId, BoreholeId, editing));
            foreach (var product in new[] { Product("331"), Product("35") })
            {
                var job = new DownloadNormalImage(product, new MemoryImageDownloader(), "x1");
                job.RunActivity(CancellationToken.None).Wait();
                store.Dispatch(new BoxDownloadJobCompleted(ProjectId, BoreholeId, "x1", job));
            }

            store.PumpUntil(() => tray.BoxLayers.Any(x => x.ImageUri != null));
            return (store, tray);
        }

        /// <summary>The cached images are taken as fresh.</summary>
        private sealed class NoUpdates : IUpdateStaleFiles
        {
            public Task UpdateFile(string url, DateTime dateModified, Action onStart = null, Action<DateTime> onUpdate = null,
                Action onRemove = null, Action onDone = null, Action<Exception> onFail = null, bool force = false) => Task.CompletedTask;
        }
    }
}
