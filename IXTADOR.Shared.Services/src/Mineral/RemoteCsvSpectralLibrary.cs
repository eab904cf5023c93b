/*
 * Loads spectral library minerals from CSV files on a static host. S3GlobalLibraryFileDownloader
 * turns a file's sensor and file type ids into a URL under PathToStaticFiles and returns a
 * RemoteFile bound to the authentication context. RemoteCsvSpectralLibrary builds that file from
 * string ids, reads it as text, and turns every column after the first into a MineralSpectra that
 * shares the first column's wavelengths. PathToStaticFiles is static, so every downloader instance
 * shares it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public class S3GlobalLibraryFileDownloader : IGlobalLibraryFileDownloader
    {
        private readonly Authentication.IAuthenticationContext _authenticationContext;
        /// <summary>The shared spectral library host; the program's start sets it from its settings.</summary>
        public static string PathToStaticFiles { get; set; } = "https://static-resources.example/spectral-library";

        public S3GlobalLibraryFileDownloader(Authentication.IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        /// <summary>
        /// Only builds a RemoteFile for the URL; for example, sensor 5 and file type 12 give
        /// PathToStaticFiles/5_12.csv.
        /// </summary>
        public async Task<IFile> Download(Files.DataTransferObjects.File file)
        {
            var fileName = GetFilename(file);
            return new RemoteFile($"{PathToStaticFiles}/{fileName}", _authenticationContext);
        }

        protected string GetFilename(Files.DataTransferObjects.File file)
        {
            // Naming convention <sensorid>_<filetypeid>.csv
            return $"{file.SensorId}_{file.FileTypeId}.csv";
        }
    }


    public class RemoteCsvSpectralLibrary : ISpectralLibrary
    {
        private readonly IGlobalLibraryFileDownloader _downloader;

        public RemoteCsvSpectralLibrary(IGlobalLibraryFileDownloader downloader)
        {
            _downloader = downloader;
        }

        public async Task<IEnumerable<MineralSpectra>> GetMinerals(string sensorId, string fileTypeId)
        {
            var csvContent = await GetCsvContents(sensorId, fileTypeId);
            // Null text is returned as a null result, not as an empty sequence.
            if (null == csvContent) return null;

            var csv = new CsvParser(csvContent);
            return ExtractMineralSpectras(csv);
        }

        private async Task<string> GetCsvContents(string sensorId, string fileTypeId)
        {
            // Only the two ids are set on this file, since they are all the downloader uses to
            // build the name.
            var file = new IXTADOR.Shared.Services.Files.DataTransferObjects.File();

            // Both ids must be integer strings; int.Parse throws FormatException on other text and
            // ArgumentNullException on null.
            file.FileTypeId = int.Parse(fileTypeId);
            file.SensorId = int.Parse(sensorId);

            var csv_file = await _downloader.Download(file);

            // read stream
            var csvContent = await csv_file.ReadAsString(CancellationToken.None);

            return csvContent;
        }

        private IEnumerable<MineralSpectra> ExtractMineralSpectras(CsvParser csv)
        {
            // The wavelength array is read once and handed to every spectrum built below.
            var wavelengths = csv.DoubleValuesForColumn(0);

            // first column is the waveband, the following columns are reflectance values  
            var numberOfSpectras = csv.NumberOfColumns - 1;
            // For columns wavelength, A and B, the loop runs for i = 1 and 2, giving spectra
            // titled A and B. A file with only the wavelength column gives an empty list.
            var mineralSpectras = new List<MineralSpectra>(numberOfSpectras);
            for (var i = 1; i <= numberOfSpectras; i++)
            {
                // Column headers become titles, and indexing from 1 skips the wavelength column.
                var title = csv.HeaderForColumn(i);
                var reflectance = csv.DoubleValuesForColumn(i);

                var spectras = new MineralSpectra(title, reflectance, wavelengths);
                mineralSpectras.Add(spectras);
            }
            return mineralSpectras;
        }
    }
}
