/*
 * Serves a fixed catalogue of spectral reference libraries and looks up the mineral spectra for
 * any one of them. GetGlobalLibraries builds the catalogue in memory on every call, with no
 * outside source. GetMineralsFor passes a chosen entry's sensor and file type id to the injected
 * spectral library, which does the retrieval. The injected dependency is stored once at
 * construction and is used only by GetMineralsFor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public class HardCodedGlobalLibraryReadModel : IGlobalLibraryReadModel
    {
        private readonly ISpectralLibrary _libraryRetriever;

        public HardCodedGlobalLibraryReadModel(ISpectralLibrary libraryRetriever)
        {
            _libraryRetriever = libraryRetriever;
        }

        /// <summary>
        /// Marked async without any await, so it finishes synchronously and returns an
        /// already-completed task. A new list and new entries are built on each call, so a caller
        /// may change them without affecting later calls. Eight entries are returned in the order
        /// they are added.
        /// </summary>
        public async Task<IEnumerable<GlobalLibrary>> GetGlobalLibraries()
        {
            List<GlobalLibrary> globalLibraries = new List<GlobalLibrary>();

            // A file type id is not unique on its own: 593, 594 and 596 each appear under two
            // sensors. An entry is therefore identified by its sensor and file type id together,
            // which is the pair GetMineralsFor sends.
            GlobalLibrary library = new GlobalLibrary
            {
                Sensor = Sensor.Swir,
                FileTypeId = "593",
                Name = "TC Library",
                Description = "A selection of mineral spectra sourced by GarroTor from various reference libraries.  These spectra represent good reference signatures of the different minerals."
            };

            globalLibraries.Add(library);

            library = new GlobalLibrary
            {
                Sensor = Sensor.Swir,
                FileTypeId = "596",
                Name = "TC Auto Dominant Library",
                Description = "Reference library spectra used in the GarroTor Dominant Mineral Map process."
            };

            globalLibraries.Add(library);

            GlobalLibrary library2 = new GlobalLibrary
            {
                Sensor = Sensor.Vn_Swir,
                FileTypeId = "595",
                Name = "USGS Library",
                Description = "Spectra from the USGS Spectral Library  (Kokaly et al., 2017). The spectra have been resampled for use with the GarroTor cameras and datasets."
            };

            globalLibraries.Add(library2);

            GlobalLibrary library3 = new GlobalLibrary
            {
                Sensor = Sensor.Lwir_Owl,
                FileTypeId = "593",
                Name = "TC Library",
                Description = "A selection of mineral spectra sourced by GarroTor from various reference libraries.  These spectra represent good reference signatures of the different minerals."
            };

            globalLibraries.Add(library3);

            GlobalLibrary library4 = new GlobalLibrary
            {
                Sensor = Sensor.Lwir_Owl,
                FileTypeId = "594",
                Name = "JHU Library",
                Description = "Spectra from the John Hopkins University (JHU) Spectral Library (Baldridge et al., 2009).  These spectra have been resampled for use with the GarroTor cameras and datasets."
            };

            globalLibraries.Add(library4);

            GlobalLibrary library5 = new GlobalLibrary
            {
                Sensor = Sensor.Lwir_Owl,
                FileTypeId = "596",
                Name = "TC Auto Dominant Library",
                Description = "Reference library spectra used in the GarroTor Dominant Mineral Map process."
            };

            globalLibraries.Add(library5);

            // This is the only Sensor.Mwir entry. Sensor.Lwir_Owl entries come both before and
            // after it, so any grouping by sensor is left to the caller.
            GlobalLibrary library6 = new GlobalLibrary
            {
                Sensor = Sensor.Mwir,
                FileTypeId = "594",
                Name = "JHU Library",
                Description = "Spectra from the John Hopkins University (JHU) Spectral Library (Baldridge et al., 2009). These spectra have been resampled for use with the GarroTor cameras and datasets."
            };

            globalLibraries.Add(library6);

            GlobalLibrary library7 = new GlobalLibrary
            {
                Sensor = Sensor.Lwir_Owl,
                FileTypeId = "597",
                Name = "TC Field Library",
                Description = "Field spectra of mineral samples measured using the GarroTor LWIR cameras.  Spectral signatures are supported by concurrent SWIR data."
            };

            globalLibraries.Add(library7);

            GlobalLibrary library8 = new GlobalLibrary
            {
                Sensor = Sensor.Lwir_Owl,
                FileTypeId = "598",
                Name = "CSIRO Library M8",
                Description = "Spectra from the CSIRO Australia M8 Spectral Library (Schodlok et al., 2009).  The spectra have been resampled for use with the GarroTor cameras and datasets."
            };

            globalLibraries.Add(library8);

            return globalLibraries;
        }

        /// <summary>
        /// The sensor is sent as the decimal string of the enum's underlying integer, not its name.
        /// For example, an entry whose sensor has value 2 and file type id 594 is requested as
        /// ("2", "594"). A null library throws before the retriever is called, and the retriever's
        /// task is returned without awaiting.
        /// </summary>
        public Task<IEnumerable<MineralSpectra>> GetMineralsFor(GlobalLibrary library)
        {
            return _libraryRetriever.GetMinerals(((int)library.Sensor).ToString(), library.FileTypeId);
        }
    }
}
