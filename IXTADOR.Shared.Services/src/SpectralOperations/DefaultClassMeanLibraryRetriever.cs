/*
 * Fetches one class's mean spectrum from a loaded class-mean library, either by class number or by
 * a position on the SOM grid. Configure must run first: it stores the class group and has the data
 * source load data for a box id. Lookups return null until the data source reports data. A point
 * lookup scales fractional coordinates to a grid cell, asks the spectral operation which class
 * owns that cell, then fetches and titles that class's library entry.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations {
    public class DefaultClassMeanLibraryRetriever : IClassMeanLibraryRetriever {
        private readonly ISpectralOperation _spectralOperations;
        private readonly IMultiSomClassGroupDataSource _dataSource;
        private MultiSomClassGroup _classGroup;
        /// <summary>
        /// Null before Configure is ever called, false while a load is running or after a failed
        /// load, true after a successful load.
        /// </summary>
        private bool? _isConfigured;

        public MultiSomClassGroup ClassGroup {
            get { return _classGroup; }
        }

        public DefaultClassMeanLibraryRetriever(ISpectralOperation spectralOperations, IMultiSomClassGroupDataSource dataSource) {
            _spectralOperations = spectralOperations;
            _dataSource = dataSource;
        }

        public bool? IsConfigured {
            get { return _isConfigured; }
        }

        public async Task Configure(string boxId, MultiSomClassGroup classGroup) {
            // Cleared before the await so callers see the load in progress rather than a true left
            // over from an earlier configuration.
            _isConfigured = false;
            _classGroup = classGroup;

            _isConfigured = await _dataSource.Load(boxId, classGroup);
        }

        /// <summary>
        /// Expects 1-based cell coordinates; zero or negative values give null rather than a call
        /// into the spectral operation.
        /// </summary>
        private ClassMeanLibrary LibraryForPoint(int x, int y) {
            if(!_dataSource.HasData || x <= 0 || y <= 0)
                return null;

            try {
                int classNo = _spectralOperations.ReturnClassFromPoint(x, y, _dataSource.SomData, _dataSource.SomHeader);
                // ReturnClassFromPoint can return -1 when an SOM is missing values;
                // since class numbers are 1 to N, use that as an error check
                if(classNo <= 0)
                    return null;
                ClassMeanLibrary lib = _spectralOperations.ReturnSingleClassInSpectralLibrary(_dataSource.LibraryData, _dataSource.LibraryHeader, classNo);
                // The sensor description comes from the class group stored by Configure.
                lib.LibraryTitle = string.Format("Class {0} ({1})", classNo, _classGroup.Sensor.GetDescription());
                return lib;
            } catch(ArgumentOutOfRangeException) {
                // In ReturnClassFromPoint, the x and y might be out of range
                // In ReturnSingleClassInSpectralLibrary, the class number might be out of range
                return null;
            }
        }

        public ClassMeanLibrary LibraryForPoint(double percentageX, double percentageY) {
            if(!_dataSource.HasData || percentageX <= 0 || percentageY <= 0)
                return null;

            // Ceiling makes a fraction in (0, 1] a 1-based cell: with 100 samples, 0.005 gives 1
            // and 0.5 gives 50; a fraction above 1 gives a cell past the grid.
            int x = (int)Math.Ceiling(_dataSource.SomHeader.samples*percentageX);
            int y = (int)Math.Ceiling(_dataSource.SomHeader.lines*percentageY);
            return LibraryForPoint(x, y);
        }

        /// <summary>
        /// Returns null when no data is loaded or the class number is not positive.
        /// </summary>
        public ClassMeanLibrary LibraryForClass(int classNumber) {
            if(!_dataSource.HasData || classNumber <= 0)
                return null;

            try {
                ClassMeanLibrary lib = _spectralOperations.ReturnSingleClassInSpectralLibrary(_dataSource.LibraryData, _dataSource.LibraryHeader, classNumber);
                lib.LibraryTitle = string.Format("Class {0} ({1})", classNumber, _classGroup.Sensor.GetDescription());
                return lib;
            } catch(ArgumentOutOfRangeException) {
                // In ReturnSingleClassInSpectralLibrary, the class number might be out of range
                return null;
            }
        }
    }
}
