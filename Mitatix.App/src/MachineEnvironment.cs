// Stands in for the desktop shell's platform environment: this machine's folders, the program's
// name and version, preferences kept in the data folder, files and images on the local disk. There
// is no desktop here, so opening a file, folder or web page prints what would be opened.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Newtonsoft.Json;

namespace Mitatix.App
{
    /// <summary>
    /// Preferences (storage root, export folder, installation id, pending file migration) are read
    /// from preferences.json in the data folder and written back by Save. The storage root is the
    /// data folder until the user picks another; a root that cannot be created is reported as not
    /// located, and the data folder serves as the interim root. Paths may use "\" or "/".
    /// </summary>
    public class MachineEnvironment : IEnvironment
    {
        private readonly string _preferencesPath;
        private readonly Action _stop;

        public MachineEnvironment(string dataFolder, Action stop)
        {
            _stop = stop;
            Directory.CreateDirectory(dataFolder);
            _preferencesPath = Path.Combine(dataFolder, "preferences.json");
            if (File.Exists(_preferencesPath))
            {
                JsonConvert.PopulateObject(File.ReadAllText(_preferencesPath), this);
            }

            var assembly = typeof(MachineEnvironment).Assembly.GetName();
            ApplicationName = assembly.Name;
            ApplicationVersion = assembly.Version.ToString();
            OffLineStorageRootPath = OffLineStorageRootPath ?? dataFolder;
            OriginalStorageRootPath = OffLineStorageRootPath;
            ExportLocation = ExportLocation ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Mitatix");
            UniqueId = UniqueId ?? Guid.NewGuid().ToString();
            try
            {
                Directory.CreateDirectory(Native(OffLineStorageRootPath));
                FailedToLocateOfflineStorageRootPath = false;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                FailedToLocateOfflineStorageRootPath = true;
                InterimOffLineStorageRootPath = dataFolder;
            }
            Save();
        }

        [JsonIgnore]
        public string ApplicationName { get; set; }

        [JsonIgnore]
        public string ApplicationVersion { get; set; }

        [JsonIgnore]
        public HttpHeader UserAgent => new HttpHeader
        {
            Name = "User-Agent",
            Value = $"{ApplicationName}/{ApplicationVersion} ({System.Environment.OSVersion})"
        };

        public string OffLineStorageRootPath { get; set; }

        [JsonIgnore]
        public long OffLineStorageSizeOnDisk => SizeOf(OffLineStorageRootPath);

        [JsonIgnore]
        public string OriginalStorageRootPath { get; private set; }

        public string ExportLocation { get; set; }

        public FileMigrationInstruction FileMigration { get; set; }

        [JsonIgnore]
        public bool FailedToLocateOfflineStorageRootPath { get; set; }

        public string InterimOffLineStorageRootPath { get; set; }

        public string UniqueId { get; set; }

        public void Save()
        {
            File.WriteAllText(_preferencesPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Starts the program anew with the same arguments and ends this one.</summary>
        public void Restart()
        {
            ProgramRunner.Start(Assembly.GetEntryAssembly().Location, System.Environment.GetCommandLineArgs().Skip(1).ToArray());
            _stop();
        }

        public void Open(string path)
        {
            Console.WriteLine("[open] " + Native(path));
        }

        public void OpenBrowser(string url)
        {
            Console.WriteLine("[browser] " + url);
        }

        /// <summary>
        /// Copies, moves or deletes the files below the migration's source, reporting the share
        /// done in percent; once done the migration is cleared and the preferences saved.
        /// </summary>
        public async Task MigrateFiles(Action<double> progressCallback, Action<string> statusCallback, Action<string> progressDescriptionCallback, Action<bool> migrateInProgressCallback, Action<bool> gatherFilesInProgressCallback)
        {
            var migration = FileMigration;
            var source = Native(migration.SourcePath);
            var destination = Native(migration.DestinationPath ?? "");
            gatherFilesInProgressCallback(true);
            statusCallback("Gathering files.");
            var files = Directory.Exists(source) ? Directory.GetFiles(source, "*", SearchOption.AllDirectories) : new string[0];
            gatherFilesInProgressCallback(false);

            migrateInProgressCallback(true);
            await Task.Run(() =>
            {
                for (var i = 0; i < files.Length; i++)
                {
                    progressDescriptionCallback($"{i + 1} of {files.Length}: {files[i].Substring(source.Length).TrimStart(Path.DirectorySeparatorChar)}");
                    if (migration.FileAction != FileMigrationInstruction.FileActionEnum.Delete)
                    {
                        var target = Path.Combine(destination, files[i].Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(files[i], target, true);
                    }
                    if (migration.FileAction != FileMigrationInstruction.FileActionEnum.Copy)
                    {
                        File.Delete(files[i]);
                    }
                    progressCallback(100.0 * (i + 1) / files.Length);
                }
            });
            migrateInProgressCallback(false);
            statusCallback("Files moved.");

            FileMigration = null;
            Save();
        }

        public long GetTotalFileSizeOnDisk()
        {
            return SizeOf(OffLineStorageRootPath);
        }

        /// <summary>The unit for a size given in megabytes.</summary>
        public DataVolumeSymbolEnum GetDataVolumeSymbol(double dataRemaining)
        {
            if (dataRemaining < 0 || double.IsNaN(dataRemaining)) return DataVolumeSymbolEnum.NA;
            if (dataRemaining < 1) return DataVolumeSymbolEnum.kB;
            if (dataRemaining < 1024) return DataVolumeSymbolEnum.MB;
            if (dataRemaining < 1024 * 1024) return DataVolumeSymbolEnum.GB;
            if (dataRemaining < 1024.0 * 1024 * 1024) return DataVolumeSymbolEnum.TB;
            return DataVolumeSymbolEnum.NA;
        }

        public void DeleteFolder(string path)
        {
            if (Directory.Exists(Native(path)))
            {
                Directory.Delete(Native(path), true);
            }
        }

        public string ConfirmPathExists(string path)
        {
            Directory.CreateDirectory(Native(path));
            return path;
        }

        public bool PathExists(string path)
        {
            return Directory.Exists(Native(path)) || File.Exists(Native(path));
        }

        public void RotateAndSave(string inputPath, string outputPath)
        {
            RotateAndSave(inputPath, outputPath, 180);
        }

        /// <summary>Turns the image clockwise by a multiple of 90 degrees, keeping its format.</summary>
        public void RotateAndSave(string inputPath, string outputPath, int degrees)
        {
            using (var image = Image.FromFile(Native(inputPath)))
            {
                var format = image.RawFormat;
                switch (((degrees % 360) + 360) % 360)
                {
                    case 0: break;
                    case 90: image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                    case 180: image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                    case 270: image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                    default: throw new ArgumentException("Only multiples of 90 degrees: " + degrees, nameof(degrees));
                }
                image.Save(Native(outputPath), format);
            }
        }

        public string RotateToTemp(string inputPath, int degrees)
        {
            var temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(Native(inputPath)));
            RotateAndSave(inputPath, temp, degrees);
            return temp;
        }

        public void DeleteFile(string path)
        {
            File.Delete(Native(path));
        }

        /// <summary>The text of the resource bundled in this program whose name ends with the path.</summary>
        public string ReadResourceFile(string path)
        {
            var assembly = typeof(MachineEnvironment).Assembly;
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + path, StringComparison.Ordinal));
            if (name == null)
            {
                throw new FileNotFoundException("No bundled resource " + path);
            }
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Native(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static long SizeOf(string folder)
        {
            var native = Native(folder ?? "");
            return Directory.Exists(native)
                ? Directory.GetFiles(native, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length)
                : 0;
        }
    }
}
