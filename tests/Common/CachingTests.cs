/*
 * Checks how the app caches downloads and responses. Each test starts a Loopback service with
 * chosen content, status codes and dates, and creates a Shell given that service's URL. It then
 * resolves the file retriever, stale-file updater, data store and other services through Mvx, and
 * checks both what they return and which requests reached the service. Copies on disk are located
 * with FileOnDisk.GetPath(url, date), mapped by shell.FileStore.NativePath, so a test can seed a
 * copy beforehand or look for one afterwards. The using blocks dispose the service and the shell
 * at the end of every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;
using File = System.IO.File;

namespace Mitatix.Tests.Common
{
    public class CachingTests
    {
        /// <summary>
        /// The service sees this as "/" + Url, while the file's content link is "/content/" + Url.
        /// </summary>
        private const string Url = "filemanagement/v1/imageproduct/box/b1/sensor/1/product/p1";
        private const string Date1 = "1500000000";
        private const string Date2 = "1600000000";
        /// <summary>
        /// If the converter gave null, .Value would throw during static initialisation and fail
        /// every test in the class; Date2 is the later date, which the tests about newer versions
        /// rely on.
        /// </summary>
        private static readonly DateTime Day1 = UnixDateTimeConverter.DateFromString(Date1).Value;
        private static readonly DateTime Day2 = UnixDateTimeConverter.DateFromString(Date2).Value;

        /// <summary>
        /// Counts only GETs of the file's own path, so fetches of the "/content/" link are left
        /// out; for example, a download followed by a read from disk counts 1.
        /// </summary>
        private static int Asked(Loopback service) => service.Requests.Count(r => r.Item1 == "GET /" + Url);

        private static Task<string> Read(IFile file) => file.ReadAsString(CancellationToken.None);

        [Fact]
        public async Task A_file_is_downloaded_once_then_served_from_disk_by_its_date()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "v1", Date1);
                var retriever = Mvx.Resolve<IFileRetriever>();

                // The first call gives no date, so it must download; the second names Day1, the
                // date the service sent, so it must be answered from disk and the count stays at
                // 1.
                Assert.Equal("v1", await Read(await retriever.GetFile(Url)));
                var again = await retriever.GetFile(Url, Day1);

                Assert.Equal("v1", await Read(again));
                Assert.Equal(1, Asked(service));
            }
        }

        [Fact]
        public async Task A_file_whose_link_answers_an_error_is_not_kept_on_disk()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "v1", Date1);
                // The content link now fails with 403. GetFile must throw, and no copy may remain
                // at the path the Day1 download would have used.
                service.Reply("/content/" + Url, 403, "expired");

                await Assert.ThrowsAnyAsync<Exception>(() => Mvx.Resolve<IFileRetriever>().GetFile(Url));

                Assert.False(File.Exists(shell.FileStore.NativePath(FileOnDisk.GetPath(Url, Day1))));
            }
        }

        [Fact]
        public async Task The_latest_file_is_asked_for_with_the_date_on_disk_and_kept_when_unchanged()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "v1", Date1);
                var retriever = Mvx.Resolve<IFileRetriever>();
                await retriever.GetFile(Url);
                // From here the service answers 304 for the file. GetLatestFile must keep the "v1"
                // copy, and its request must carry that copy's date, Date1, in X-Date-Modified.
                service.Reply("/" + Url, 304);

                var latest = await retriever.GetLatestFile(Url);

                Assert.Equal("v1", await Read(latest));
                Assert.Equal(Date1, service.Requests.Last(r => r.Item1 == "GET /" + Url).Item2["X-Date-Modified"]);
            }
        }

        [Fact]
        public async Task A_newer_latest_file_is_kept_under_its_new_date()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "v1", Date1);
                var retriever = Mvx.Resolve<IFileRetriever>();
                await retriever.GetFile(Url);
                // The service now sends "v2" dated Date2. GetLatestFile fetches it, and GetFile
                // with Day2 is then served from disk: two GETs in all.
                service.ServeFile(Url, "v2", Date2);

                Assert.Equal("v2", await Read(await retriever.GetLatestFile(Url)));
                var byNewDate = await retriever.GetFile(Url, Day2);

                Assert.Equal("v2", await Read(byNewDate));
                Assert.Equal(2, Asked(service));
            }
        }

        [Fact]
        public async Task Offline_a_file_asked_for_with_another_date_is_served_from_the_copy_on_disk()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "v1", Date1);
                await Mvx.Resolve<IFileRetriever>().GetFile(Url);
                // Built by hand so that it sees a Watcher that reports offline. Asked for Day2,
                // which matches no copy on disk, it must still return the Day1 copy and must not
                // contact the service.
                IFileRetriever offline = new CachingAwsFileRetriever(Mvx.Resolve<IMicroServiceRequestInterface>(), shell.FileStore,
                    Mvx.Resolve<IMvxMessenger>(), new Watcher { IsOnline = false }, Mvx.Resolve<IAuthenticationContext>());

                var file = await offline.GetFile(Url, Day2);

                Assert.Equal("v1", await Read(file));
                Assert.Equal(1, Asked(service));
            }
        }

        [Fact]
        public async Task The_image_path_of_a_box_product_is_where_its_download_is_kept()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "image", Date1);
                await Mvx.Resolve<IFileRetriever>().GetFile(Url);
                // Box b1, sensor 1, product p1 and Modified Day1 match Url's segments and the
                // served date, so NormalPath must point at the file the download wrote.
                var product = new BoxProduct { ProductId = "p1", Sensor = (Sensor)1, Modified = Day1 };

                var path = Mvx.Resolve<IImagePathProvider>().NormalPath("b1", product);

                Assert.Equal("image", File.ReadAllText(path));
            }
        }

        [Fact]
        public async Task A_newer_version_replaces_the_stale_copy()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                // The stale copy is seeded by hand at its Day1 path instead of being downloaded.
                var stale = shell.FileStore.NativePath(FileOnDisk.GetPath(Url, Day1));
                Directory.CreateDirectory(Path.GetDirectoryName(stale));
                File.WriteAllText(stale, "v1");
                service.ServeFile(Url, "v2", Date2);
                DateTime? updated = null;

                // Expected: onUpdate receives Day2, the Day1 copy is deleted, "v2" is written at
                // the Day2 path, and the single GET carries Date1.
                await Mvx.Resolve<IUpdateStaleFiles>().UpdateFile(Url, Day1, onUpdate: d => updated = d);

                Assert.Equal(Day2, updated);
                Assert.False(File.Exists(stale));
                Assert.Equal("v2", File.ReadAllText(shell.FileStore.NativePath(FileOnDisk.GetPath(Url, Day2))));
                Assert.Equal(Date1, service.Requests.Single(r => r.Item1 == "GET /" + Url).Item2["X-Date-Modified"]);
            }
        }

        /// <summary>
        /// Exactly one callback must fire: 304 calls the "done" callback, 410 the "removed" one,
        /// and a 200 with an empty body the "failed" one.
        /// </summary>
        [Theory]
        [InlineData(304, "done")]
        [InlineData(410, "removed")]
        [InlineData(200, "failed")]
        public async Task The_service_answer_decides_what_becomes_of_the_cached_copy(int status, string outcome)
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                var cached = shell.FileStore.NativePath(FileOnDisk.GetPath(Url, Day1));
                Directory.CreateDirectory(Path.GetDirectoryName(cached));
                File.WriteAllText(cached, "v1");
                service.Reply("/" + Url, status, "");
                var outcomes = new List<string>();

                await Mvx.Resolve<IUpdateStaleFiles>().UpdateFile(Url, Day1, null, d => outcomes.Add("updated"),
                    () => outcomes.Add("removed"), () => outcomes.Add("done"), e => outcomes.Add("failed"));

                Assert.Equal(new[] { outcome }, outcomes);
                // The seeded copy is deleted only when the service answers 410.
                Assert.Equal(outcome != "removed", File.Exists(cached));
            }
        }

        [Fact]
        public async Task A_file_is_checked_at_most_once_a_minute_unless_forced()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                // There is no copy on disk here. The second call comes right after the first, so
                // it must not reach the service; only force makes a second request.
                service.Reply("/" + Url, 304);
                var updater = Mvx.Resolve<IUpdateStaleFiles>();

                await updater.UpdateFile(Url, Day1);
                await updater.UpdateFile(Url, Day1);
                Assert.Equal(1, Asked(service));

                await updater.UpdateFile(Url, Day1, force: true);
                Assert.Equal(2, Asked(service));
                // A forced check is expected to send no X-Date-Modified header.
                Assert.Null(service.Requests.Last().Item2["X-Date-Modified"]);
            }
        }

        [Fact]
        public async Task A_response_kept_in_the_data_store_is_answered_once_instead_of_the_service()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.Reply("/projects/p1", 200, "{\"Name\":\"from service\"}");
                // The key has no leading slash, while the service path does. The stored response
                // answers the first request, and the second goes to the service.
                Mvx.Resolve<IDataStore>().Save("projects/p1", "{\"Name\":\"kept\"}");
                var requests = Mvx.Resolve<IMicroServiceRequestInterface>();

                Assert.Equal("kept", (await requests.Request<Named>("projects/p1")).Name);
                Assert.Equal("from service", (await requests.Request<Named>("projects/p1")).Name);
            }
        }

        [Fact]
        public async Task A_global_library_file_on_disk_is_not_downloaded_again()
        {
            using (var shell = new Shell())
            {
                // The seeded path is built from SensorId 1 and FileTypeId 7. No Loopback is
                // started, and the test expects the seeded text back.
                var cached = shell.FileStore.NativePath("Mitatix/Global/1_7.csv");
                Directory.CreateDirectory(Path.GetDirectoryName(cached));
                File.WriteAllText(cached, "wavelength,quartz");

                var file = await Mvx.Resolve<IGlobalLibraryFileDownloader>().Download(new IXTADOR.Shared.Services.Files.DataTransferObjects.File { SensorId = 1, FileTypeId = 7 });

                Assert.Equal("wavelength,quartz", await Read(file));
            }
        }

        [Fact]
        public void The_disk_data_store_copies_and_moves_only_an_existing_resource_over_its_target()
        {
            using (var shell = new Shell())
            {
                var store = Mvx.Resolve<IDataStore>();
                store.Save("a", "1");
                store.Save("b", "old");

                // Copy overwrites the existing "b". After the Move, "a" is gone, so further moves
                // or copies of it return false and create no "d".
                Assert.True(store.Copy("a", "b"));
                Assert.Equal("1", store.Get("b"));
                Assert.True(store.Move("a", "c"));
                Assert.Null(store.Get("a"));
                Assert.False(store.Move("a", "d"));
                Assert.False(store.Copy("a", "d"));
                Assert.Null(store.Get("d"));
            }
        }

        /// <summary>
        /// The JSON responses are read into this class; only Name is checked.
        /// </summary>
        private class Named
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// A fixed connectivity state for the offline retriever; it never allows retrying the
        /// connection.
        /// </summary>
        private class Watcher : IConnectivityWatcher
        {
            public bool IsOnline { get; set; }
            public bool CanRetryConnection => false;
        }
    }
}
