/*
 * Drives a BoreholeFinderViewModel over a Loopback service and checks how it ranks its boreholes
 * by product counts taken from the project's statistics. Each test builds per-borehole statistics
 * JSON with Stats and passes it to OpenFinder. OpenFinder routes the borehole list, grouping and
 * statistics requests, selects project P1, and waits until the finder lists three product entries
 * and two boreholes. Each test then changes the sort option or the picked product, or runs a
 * refresh, and compares the boreholes' Name and Count pairs.
 */
using System.Linq;
using Mitatix.App;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The borehole finder's sorting by product counts, from the project information (filemanagement …/stats).</summary>
    public class BoreholeSortingTests
    {
        /// <summary>
        /// Builds one borehole's statistics object. Each tuple becomes its own sensor entry holding
        /// a single product with that alias and count. The doubled braces in the interpolated
        /// strings are literal JSON braces.
        /// </summary>
        private static string Stats(string borehole, params (string sensor, string alias, int count)[] products) =>
            $"{{\"boreholeId\":\"{borehole}\",\"lastModifiedDate\":1704153600,\"sensor\":[" + string.Join(",", products.Select(p =>
                $"{{\"sensorTitle\":\"{p.sensor}\",\"products\":[{{\"aliasName\":\"{p.alias}\",\"productCount\":{p.count},\"lastModifiedDate\":1704153600}}]}}")) + "]}";

        /// <summary>Sorted by "Most Products", picking a product in the dropdown counts that product only.</summary>
        [Fact]
        public void PickingAProductSortsTheBoreholesByItsCount()
        {
            using (var service = new Loopback().Register())
            {
                // B1 has 5 Core Photo and 1 Mineral Map, and B2 has 3 Mineral Map, so across all
                // products B1 totals 6 and B2 totals 3.
                var (store, finder) = OpenFinder(service, Data.Array(Stats("B1", ("RGB", "Core Photo", 5), ("SWIR", "Mineral Map", 1)), Stats("B2", ("SWIR", "Mineral Map", 3))));

                finder.SelectedSortOption = finder.SortOptions.Single(o => o.Name == "Most Products");
                // Captured before any product is picked, so it records the all-products ranking:
                // DH-1 with 6 ahead of DH-2 with 3.
                var allProducts = finder.Boreholes.Select(b => b.Name + " " + b.Count).ToList();
                finder.SelectedProduct = "Mineral Map (SWIR)";

                // One entry for all products, then one per alias labelled with its sensor in
                // parentheses.
                Assert.Equal(new[] { "-- All Products --", "Core Photo (RGB)", "Mineral Map (SWIR)" }, finder.Products);
                Assert.Equal(new[] { "DH-1 6", "DH-2 3" }, allProducts);
                // With only Mineral Map counted, B1 drops to 1, so DH-2 with 3 now leads.
                Assert.Equal(new[] { "DH-2 3", "DH-1 1" }, finder.Boreholes.Select(b => b.Name + " " + b.Count));
            }
        }

        /// <summary>The finder's own borehole fetch landing after the statistics keeps each borehole's count.</summary>
        [Fact]
        public void BoreholesFetchedAfterTheStatisticsKeepTheirCounts()
        {
            using (var service = new Loopback().Register())
            {
                var (store, finder) = OpenFinder(service, Data.Array(Stats("B1", ("RGB", "Core Photo", 2)), Stats("B2", ("SWIR", "Mineral Map", 3))));

                // Counting the earlier successes first lets the wait below see only the fetch that
                // the refresh starts.
                var fetches = store.SeenOf<FetchBoreholesSuccess>().Count();
                finder.RefreshCommand.Execute(null);
                store.WaitFor(s => store.SeenOf<FetchBoreholesSuccess>().Count() > fetches, "the finder's borehole fetch");
                store.Settle();
                finder.SelectedSortOption = finder.SortOptions.Single(o => o.Name == "Most Products");

                // B1's 2 and B2's 3 survive the refetched borehole list, which puts DH-2 first.
                Assert.Equal(new[] { "DH-2 3", "DH-1 2" }, finder.Boreholes.Select(b => b.Name + " " + b.Count));
            }
        }

        /// <summary>A picked product a borehole lacks shows 0 and no date, whatever was picked before.</summary>
        [Fact]
        public void APickedProductABoreholeLacksShowsNoCount()
        {
            using (var service = new Loopback().Register())
            {
                var (store, finder) = OpenFinder(service, Data.Array(Stats("B1", ("RGB", "Core Mask", 3)), Stats("B2", ("LWIR", "Mineral Map", 2))));

                // Picking Core Mask first gives DH-1 a count of 3, so the next pick checks that
                // this count is not carried over.
                finder.SelectedProduct = "Core Mask (RGB)";
                finder.SelectedProduct = "Mineral Map (LWIR)";

                var dh1 = finder.Boreholes.Single(b => b.Name == "DH-1");
                // DH-1 has no Mineral Map, so both its count and its date fall back to their
                // defaults.
                Assert.Equal((0, default(System.DateTime)), (dh1.Count, dh1.Date));
            }
        }

        /// <summary>Opens the finder on project P1 (boreholes DH-1, DH-2) with the given statistics, once its products are in.</summary>
        private static (AppStore, BoreholeFinderViewModel) OpenFinder(Loopback service, string stats)
        {
            // Answers the finder's requests for project P1: its two boreholes, no groupings, and
            // the given statistics.
            service.Route("GET /clientresources/v1/project/P1/borehole", Data.Array(Data.BoreholeJson("B1", "P1", "DH-1"), Data.BoreholeJson("B2", "P1", "DH-2")))
                .Route("GET /clientresources/v1/project/P1/grouping", "[]")
                .Route("GET /filemanagement/v1/project/P1/stats", stats);
            Navigation.Register();
            var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1"), Data.Borehole("B2", "P1", "DH-2") })));
            var finder = new BoreholeFinderViewModel(store.Store, null, new ApplicationLaunchService(null, null), service.Authentication);
            finder.OnResume();
            store.Dispatch(new SelectProject("P1", "C1"));
            // Products includes the all-products entry, so a count of three means both aliases
            // from the statistics are listed.
            store.WaitFor(s => finder.Products?.Count == 3 && finder.Boreholes.Count == 2, "the products");
            store.Settle();
            return (store, finder);
        }
    }
}
