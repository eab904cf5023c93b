using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.Tests.Common;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class SpectralTests
    {
        /// <summary>A box loaded after another box of the same class group gets its own files.</summary>
        [Fact]
        public async Task ASecondBoxOfTheSameClassGroupLoadsItsOwnFiles()
        {
            var source = new RemoteMultiSomDataSource(new SpectralOperation(), new BoxFiles());

            await source.Load("box1", new MultiSomClassGroup(Sensor.Swir, SomLevel.BoxLevelSOM));
            await source.Load("box2", new MultiSomClassGroup(Sensor.Swir, SomLevel.BoxLevelSOM));

            Assert.Equal((2, 2), (source.SomHeader.samples, source.LibraryHeader.samples));
        }

        /// <summary>A spectrum that only rises has no turning point, so it has no features.</summary>
        [Fact]
        public void ASpectrumWithoutATurnHasNoFeatures()
        {
            Assert.Empty(new DescribeHyperspectralGraph().CalculateFeatureVectors(new[] { 2100d, 2150, 2200, 2250 }, new[] { 0.1, 0.2, 0.3, 0.4 }, false, "SWIR", 10));
        }

        /// <summary>Each file of a box reads as a header whose samples are the box's number ("box2": 2).</summary>
        private sealed class BoxFiles : ISpectralFileRetriever
        {
            private static Task<IFile> Of(string boxId) => Task.FromResult<IFile>(new AutoSaveTests.Content("samples = " + boxId.Substring(3)));
            public Task<IFile> SomHeader(string boxId, MultiSomClassGroup group) => Of(boxId);
            public Task<IFile> SomData(string boxId, MultiSomClassGroup group) => Of(boxId);
            public Task<IFile> LibraryHeader(string boxId, MultiSomClassGroup group) => Of(boxId);
            public Task<IFile> LibraryData(string boxId, MultiSomClassGroup group) => Of(boxId);
        }
    }
}
