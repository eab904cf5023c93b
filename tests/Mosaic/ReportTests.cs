using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.MIddlewares;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services.Report;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class ReportTests
    {
        /// <summary>
        /// A borehole's report panel as MitatixMvxApp registers what its report view models need;
        /// the report files are never read here.
        /// </summary>
        private static BoreholeItemsContainerViewModel ReportPanel(MosaicStore store)
        {
            var loader = new MvxViewModelLoader();
            Mvx.LazyConstructAndRegisterSingleton<IStore<AppState>>(() => store.Store);
            Mvx.LazyConstructAndRegisterSingleton<IMvxViewModelLoader>(() => loader);
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(loader, new MvxViewPresenter()));
            Mvx.LazyConstructAndRegisterSingleton<ICsvReportRetriever>(() => new CsvReportRetriever(null));
            Mvx.LazyConstructAndRegisterSingleton<IDepthReportRetriever, CsvToDepthReportRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IMineralColorResolverFactory, MineralColorResolverFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IReportExporter>(() =>
                new ReportExporter(Mvx.Resolve<ICsvReportRetriever>(), Mvx.Resolve<IMvxFileStore>(), null, null, store.Store));
            Mvx.LazyConstructAndRegisterSingleton<IReportViewModelFactory, ReportViewModelFactory>();
            return new BoreholeItemsContainerViewModel(store.Store, loader, new MvxMessengerHub());
        }

        [Fact]
        public void ImportedReportsJoinTheOpenReportPanel()
        {
            var store = new MosaicStore(With(Borehole()).Navigated(), new ReportMiddleware());
            var panel = ReportPanel(store);

            store.Dispatch(new AddExternalReportToBoreholeItems(new ExternalReportCollection { ProjectId = ProjectId },
                new[] { new ImportedReport { Id = "r1", Name = "Zones", BoreholeId = BoreholeId, Type = ReportType.Boundary } }));

            var report = Assert.IsType<BoundaryReportViewModel>(Assert.Single(panel.BoundaryItems));
            Assert.Equal("Zones", report.Title);
        }

        /// <summary>
        /// The RGB plot command of a spectral report adds a new three-band report for the borehole
        /// to the panel, as MitatixMvxApp's mapper is set up.
        /// </summary>
        [Fact]
        public void TheRgbPlotCommandAddsAThreeBandReport()
        {
            Mapper.Reset();
            Mapper.Initialize(cfg => cfg.CreateMissingTypeMaps = true);
            var store = new MosaicStore(With(Borehole()).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"));
            var panel = ReportPanel(store);
            var spectral = (DorbeRelReportViewModel)Mvx.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest<DorbeRelReportViewModel>(), null);

            spectral.ShowCreateRGBReportDialogCommand.Execute(null);
            store.Scheduler.Run();

            var plot = Assert.IsType<ThreeBandReportViewModel>(Assert.Single(panel.BoundaryItems));
            Assert.Equal("RGB Plot", plot.Title);
            Assert.Equal(BoreholeId, plot.BoreholeId);
            Assert.Same(panel, plot.Delegate);
        }

        /// <summary>
        /// The RGB wizard's settings open only for a named RGB collection: a private one, or a
        /// shared one that already holds a three-band construction.
        /// </summary>
        [Theory]
        [InlineData(ReportType.ThreeBand, "", "RGB", false, true)]
        [InlineData(ReportType.ThreeBand, "", " ", false, false)]
        [InlineData(ReportType.ThreeBand, "77", "RGB", false, false)]
        [InlineData(ReportType.ThreeBand, "77", "RGB", true, true)]
        [InlineData(ReportType.Boundary, "", "RGB", false, false)]
        public void RgbSettingsOpenOnlyForANamedRgbCollection(ReportType type, string fileTypeId, string name, bool hasConstruction, bool expected)
        {
            var context = new ThreeBandReportWizardContext
            {
                ExternalReportCollection = new ExternalReportCollection
                {
                    _id = "c1", ReportType = type, FileTypeId = fileTypeId, DisplayName = name,
                    Construction = hasConstruction ? new ThreeBandReportConstruction() : null,
                },
            };

            Assert.Equal(expected, context.CanActivateSettings());
        }

        [Fact]
        public void AnRgbReportIsWrittenAsOneRowPerBoundary()
        {
            var context = new ThreeBandReportWizardContext
            {
                Boundaries = new List<BoundaryDisplay>
                {
                    new BoundaryDisplay(1.5, 2) { Title = "A", BackgroundColour = new SimpleColour(255, 128, 0) },
                    new BoundaryDisplay(2, 2.25) { Title = "B", BackgroundColour = new SimpleColour(0, 0, 255) },
                },
            };

            var lines = context.GetReportData().Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(new[] { "FromDepth,ToDepth,Lithology,Colour", "1.5,2,A,#FF8000", "2,2.25,B,#0000FF" }, lines);
        }
    }
}
