/*
 * Reads the four spectral files of a multi-SOM class group from the local file store: the SOM
 * header and data, and the library header and data. The headers are parsed into header information
 * and the data is held in memory. Load caches the result by state object and by its LastUpdated
 * stamp. A different object or a changed stamp clears everything; a repeat call with the same ones
 * returns true without reading the disk. It returns false when the group is not a
 * MultiSomClassGroupState, null when any of the four stored paths is missing, and true once all
 * four are loaded.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral
{
	public class LocalMultiSomDataSource : IMultiSomClassGroupDataSource
	{
		private readonly ISpectralOperation _spectralOperation;
		private readonly IMvxFileStore _fileStore;
		private MultiSomClassGroupState _previousState;
		private DateTime _previousDate;

		public bool HasData { get; private set; }

		public ENVIHeaderInformation SomHeader { get; private set; }

		public Stream SomData { get; private set; }

		public ENVIHeaderInformation LibraryHeader { get; private set; }

		public Stream LibraryData { get; private set; }

		public LocalMultiSomDataSource(ISpectralOperation spectralOperation, IMvxFileStore fileStore)
		{
			_spectralOperation = spectralOperation;
			_fileStore = fileStore;
		}

		public async Task<bool?> Load(string boxId, MultiSomClassGroup classGroup)
		{
			var state = classGroup as MultiSomClassGroupState;
			
			if (state == null || _previousState != state || _previousDate != state.LastUpdated)
			{
				HasData = false;
				SomHeader = null;
				SomData = null;
				LibraryData = null;
				LibraryHeader = null;
				_previousState = state;
			}

			if (state == null)
				return false;
			if (HasData)
				return true;
			if (state.SH == null || state.LH == null || state.SD == null || state.LD == null)
				return null;

			// Each file is opened, consumed and disposed before the next one is opened, so only
			// one file stream is open at a time.
			var stream = new FileOnDisk(_fileStore, state.SH, state.LastUpdated).ReadAsStream(CancellationToken.None).Result;
			SomHeader = _spectralOperation.ProcessHeaderStream(stream);
			stream.Dispose();

			stream = new FileOnDisk(_fileStore, state.LH, state.LastUpdated).ReadAsStream(CancellationToken.None).Result;
			LibraryHeader = _spectralOperation.ProcessHeaderStream(stream);
			stream.Dispose();

			stream = new FileOnDisk(_fileStore, state.SD, state.LastUpdated).ReadAsStream(CancellationToken.None).Result;
			// The data is copied into memory streams rewound to 0. Readers then get the full
			// content after the file stream is disposed.
			SomData = new MemoryStream();
			stream.CopyTo(SomData);
			SomData.Position = 0;
			stream.Dispose();

			stream = new FileOnDisk(_fileStore, state.LD, state.LastUpdated).ReadAsStream(CancellationToken.None).Result;
			LibraryData = new MemoryStream();
			stream.CopyTo(LibraryData);
			LibraryData.Position = 0;
			stream.Dispose();

			HasData = true;
			// _previousDate is written only after all four files loaded. If a read throws, HasData
			// stays false and the next call loads again.
			if (state.LastUpdated != null)
				_previousDate = state.LastUpdated.Value;

			return true;
		}
	}
}
