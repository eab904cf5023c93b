/*
 * Loads SOM data for a box and class group through the data source, turns it into a class-number
 * matrix via the spectral operations, and reports width (samples) and height (lines) from its
 * header. Until the data source holds data, all three come back null.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class DefaultClassNumberRetriever : IClassNumberRetriever
    {
        private readonly ISpectralOperation _spectralOperations;
        private readonly IMultiSomClassGroupDataSource _dataSource;

        private MultiSomClassGroup _classGroup;
        private bool? _isConfigured;

        public DefaultClassNumberRetriever(ISpectralOperation spectralOperations, IMultiSomClassGroupDataSource dataSource)
        {
            _spectralOperations = spectralOperations;
            _dataSource = dataSource;
        }

        public bool? IsConfigured => _isConfigured;

        public async Task<bool?> Configure(string boxId, MultiSomClassGroup classGroup)
        {
            // Set to false before the await so an unfinished load reads as not configured; null
            // means Configure was never called.
            _isConfigured = false;
            _classGroup = classGroup;

            var som = await _dataSource.Load(boxId, classGroup);

            _isConfigured = som;

            return _isConfigured;
        }

        public int[][] ClassNumberMatrix()
        {
            if (_dataSource == null || !_dataSource.HasData) return null;

            // An empty matrix, or an ArgumentOutOfRangeException while building it, is reported as
            // null just like having no data.
            try
            {
                var classMatrix = _spectralOperations.ReturnClassMatrix(_dataSource.SomData, _dataSource.SomHeader);

                if (classMatrix.Length == 0)
                {
                    return null;
                }

                return classMatrix;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public int? Width
        {
            get { return _dataSource.HasData ? (int?) _dataSource.SomHeader.samples : null; }
        }

        public int? Height
        {
            get { return _dataSource.HasData ? (int?) _dataSource.SomHeader.lines : null; }
        }
    }
}
