/*
 * Runs the app end to end against a local MicroServiceServer loaded with the StartTests data.
 * AddSwirLayer starts the app on the main thread, signs in, and opens a borehole through a launch
 * link. It adds the only product of a SWIR section in the Layers panel and pumps until the side
 * panel holds a view model of type T that passes the ready check. It then signs out and stops the
 * server. The two facts read that view model to check the heat-map range and the mineral legend.
 */
using System;
using System.IO;
using System.Linq;
using MicroServices;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.ViewModels;
using Mitatix.Tests.Start;
using Xunit;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>
    /// From the start over the micro-services stand-in and its shipped data: a SWIR layer added to
    /// DH-001's mosaic from the Layers panel brings its legend into the side panel.
    /// </summary>
    public class LegendTests
    {
        [Fact]
        public void AFeatureExtractionIsAHeatMapLayerWhoseLegendHasTheBoreholesColourRange()
        {
            // The ready check also passes when the loader reports an error, so a failed load ends
            // the wait and the asserts below report the failure.
            var heatMap = AddSwirLayer<HeatMapViewModel>("Feature Extractions", x => x.StartRange != null || x.Loader.ErrorMessage != null);

            // Compares name, start and end of the range as one tuple, so a single failure shows
            // all three values.
            Assert.Equal(("White Mica 2200 Wavelength", "2195", "2215"), (heatMap.Layer.Product.Name, heatMap.StartRange, heatMap.EndRange));
            Assert.NotEmpty(heatMap.Colours);
        }

        [Fact]
        public void TheMineralMapLayersLegendListsTheBoreholesMineralGroupsInTheirColours()
        {
            // Waits until some legend has minerals or the loader has failed, for the same reason
            // as the heat-map check.
            var legend = AddSwirLayer<MineralLegendViewModel>("Mineral Map", x => x.LayerLegends.Any(l => l.Minerals.Any()) || x.Loader.ErrorMessage != null);

            var minerals = Assert.Single(legend.LayerLegends).Minerals.Select(x => x.MineralLegendItem);
            // Exactly one layer legend is expected, with four mineral groups in this order, each
            // written as title and R,G,B.
            Assert.Equal(new[] { "Kaolin 255,0,255", "White Mica 0,170,255", "Chlorite 0,160,0", "Carbonate 255,255,0" },
                minerals.Select(x => $"{x.Title} {x.R},{x.G},{x.B}"));
        }

        /// <summary>
        /// Signs in, opens DH-001 through its launch link, picks the SWIR section's product in the
        /// Layers panel as a user would, and answers the side panel's T once ready; then signs out.
        /// </summary>
        private static T AddSwirLayer<T>(string section, Func<T, bool> ready) where T : class
        {
            // Assigned inside the pump predicate below, and returned only after sign-out and
            // server shutdown.
            T panel = null;
            StartTests.OnMainThread(() =>
            {
                var url = Loopback.FreeUrl();
                // The server is disposed when the using block ends, after the app has signed out.
                using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(StartTests.Data), SignInService.Load(StartTests.Data)))
                {
                    server.Start();
                    // A GUID in the directory name gives each call its own temporary folder.
                    var presenter = StartTests.Start(url, Path.Combine(Path.GetTempPath(), "mitatix-legend-" + Guid.NewGuid()),
                        "com.ralletec.mitatix://projectId/650000000000000000000201/boreholeId/650000000000000000000301");
                    StartTests.SignIn(presenter);

                    var mosaic = StartTests.PumpUntilShown<MosaicViewModel>(presenter);
                    OverlayConfigurationViewModel layers = null;
                    // Assigns layers inside the predicate. The null-conditional calls keep the
                    // pump waiting while the side panel or the Layers view model is absent or
                    // cannot add a layer yet.
                    StartTests.Pump(() => (layers = mosaic.SidePanel?.ActiveViews.Select(v => v.ViewModel).OfType<OverlayConfigurationViewModel>().FirstOrDefault())?.CanAddLayer == true);
                    // Selects sensor, then section, then product, as a user would. Each Single
                    // throws unless exactly one match exists, so the section must offer exactly
                    // one product.
                    layers.SelectedSensor = layers.Sensors.Single(x => x.Name == "SWIR");
                    layers.SelectedSection = layers.Sections.Single(x => x.Name == section);
                    layers.SelectedImageProduct = layers.ImageProducts.Single();

                    StartTests.Pump(() => (panel = mosaic.SidePanel.ActiveViews.Select(v => v.ViewModel).OfType<T>().FirstOrDefault()) != null && ready(panel));
                    // Signs out from the main dashboard, then waits until the login view is the
                    // last one shown.
                    StartTests.PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                    StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
                }
            });
            return panel;
        }
    }
}
