/*
 * Checks that auto-saved copies round-trip through local storage. Each test opens a Shell and
 * builds the saver, loader and folder deleter through Mvx.IocConstruct, so they share that shell's
 * storage. The saver writes content under a product url and a date, and the loader reads it back
 * by url and date. A date recorded on disk, or one served by the Loopback service, decides which
 * copy loads or gets overwritten.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using Mitatix.App.Common.Services.AutoSave;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class AutoSaveTests
    {
        /// <summary>
        /// Its "b1" segment is the box whose folder the deletion test removes. Its only "/5" is the
        /// final product number, so replacing it yields a product with nothing saved.
        /// </summary>
        private const string Url = "filemanagement/v1/imageproduct/box/b1/sensor/1/product/5";
        /// <summary>
        /// Unix seconds read by the program's own converter. Day1's string is also the date
        /// RecordDate writes and ServeFile serves, so Day1 is the "date on disk".
        /// </summary>
        private static readonly DateTime Day1 = UnixDateTimeConverter.DateFromString("1500000000").Value;
        private static readonly DateTime Day2 = UnixDateTimeConverter.DateFromString("1600000000").Value;

        private static Task<string> Read(IFile file) => file.ReadAsString(CancellationToken.None);

        [Fact]
        public async Task An_auto_saved_file_loads_back_by_its_date()
        {
            using (new Shell())
            {
                await Mvx.IocConstruct<LocalStorageAutoSaveFileSaver>().SaveFile(new Content("mask"), Url, Day1);

                var loaded = await Mvx.IocConstruct<LocalStorageAutoSaveFileLoader>().LoadFile(Url, Day1);

                Assert.Equal("mask", await Read(loaded));
            }
        }

        [Fact]
        public async Task Without_a_copy_of_the_date_asked_for_the_copy_of_the_date_on_disk_loads()
        {
            using (var shell = new Shell())
            {
                // The date is recorded before saving, so the later load asked for Day2 can fall
                // back to the Day1 copy.
                RecordDate(shell, Url, "1500000000");
                var loader = Mvx.IocConstruct<LocalStorageAutoSaveFileLoader>();
                await Mvx.IocConstruct<LocalStorageAutoSaveFileSaver>().SaveFile(new Content("mask"), Url, Day1);

                var loaded = await loader.LoadFile(Url, Day2);

                Assert.Equal("mask", await Read(loaded));
                Assert.Equal(Day1, loaded.DateModified);
                // The other product has neither a copy nor a recorded date, so null loads.
                Assert.Null(await loader.LoadFile(Url.Replace("/5", "/6"), Day2));
            }
        }

        [Fact]
        public async Task Deleting_the_boxs_auto_save_folder_leaves_nothing_to_load()
        {
            using (new Shell())
            {
                await Mvx.IocConstruct<LocalStorageAutoSaveFileSaver>().SaveFile(new Content("mask"), Url, Day1);

                await Mvx.IocConstruct<LocalStorageAutoSaveFolderDeleter>().DeleteFolder(ImageMaskProductMetaData.Folder("b1"));

                Assert.Null(await Mvx.IocConstruct<LocalStorageAutoSaveFileLoader>().LoadFile(Url, Day1));
            }
        }

        [Fact]
        public async Task Overwriting_the_original_replaces_the_cached_download_of_the_date_on_disk()
        {
            using (var service = new Loopback())
            using (var shell = new Shell(endpoint: service.Url))
            {
                service.ServeFile(Url, "downloaded", "1500000000");
                var retriever = Mvx.Resolve<IFileRetriever>();
                await retriever.GetFile(Url);

                // No date is passed, so the overwrite must land on the copy for the download's
                // X-Date-Modified, which is Day1.
                await Mvx.IocConstruct<LocalStorageAutoSaveFileSaver>().OverwriteOriginalFile(new Content("edited"), Url);

                Assert.Equal("edited", await Read(await retriever.GetFile(Url, Day1)));
            }
        }

        private static void RecordDate(Shell shell, string url, string unixDate)
        {
            var path = shell.FileStore.NativePath("Mitatix/DateModified/" + url + "/value");
            // File.WriteAllText does not create folders, so the url's nested directories are made
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, unixDate);
        }

        /// <summary>
        /// An in-memory IFile with no date and no path; its stream gives the same text as UTF-8
        /// bytes.
        /// </summary>
        internal class Content : IFile
        {
            private readonly string _text;
            public Content(string text) { _text = text; }
            public DateTime? DateModified => null;
            public Task<Stream> ReadAsStream(CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes(_text)));
            public Task<string> ReadAsString(CancellationToken cancellationToken = default) => Task.FromResult(_text);
            public Task<string> Path(CancellationToken cancellationToken = default) => Task.FromResult<string>(null);
        }
    }
}
