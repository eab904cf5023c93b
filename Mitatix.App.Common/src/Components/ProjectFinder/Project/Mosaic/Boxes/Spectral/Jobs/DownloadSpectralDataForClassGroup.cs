/*
 * Downloads four spectral files for one box and class group as a background job: the SOM header,
 * the library header, the SOM data and the library data. The base Job receives the static Execute,
 * which hands control back to this instance's Run. Run fetches both headers first and then fetches
 * each data file only if its own header succeeded. Each fetched file is kept on a public property,
 * and its stream is read so that the download actually happens. Failures are gathered under step
 * labels and thrown together only after every step has been tried, so files that did succeed stay
 * readable on the job.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

using Mitatix.App.Common.Components.Exceptions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs
{
	public class DownloadSpectralDataForClassGroup : Job
	{
		private readonly ISpectralFileRetriever	_spectralFileRetriever;
		private readonly string					_boxId;
		public MultiSomClassGroup				ClassGroup { get; }

		public IFile SomHeader    { get; private set; }
		public IFile LibraryHeader { get; private set; }
		public IFile SomData      { get; private set; }
		public IFile LibraryData   { get; private set; }


		public DownloadSpectralDataForClassGroup( ISpectralFileRetriever spectralFileRetriever, string boxId, MultiSomClassGroup classGroup )
			: base( Execute,
			JobPriority.Normal,
			JobType.Normal )
		{
			_spectralFileRetriever = spectralFileRetriever;
			_boxId                 = boxId;
			ClassGroup             = classGroup;
		}

		/// <summary>
		/// Static so it can be passed to the base constructor; the job is cast back to this type,
		/// and a job of any other type is ignored.
		/// </summary>
		private static async Task Execute( IJob job, CancellationToken cancellationToken )
		{
			if ( job is DownloadSpectralDataForClassGroup downloadJob )
				await downloadJob.Run( cancellationToken );
		}

		protected async Task Run( CancellationToken cancellationToken )
		{
			// A new dictionary is built on each run, and each label is added from only one catch,
			// so Add never meets a duplicate key.
			var exceptions = new Dictionary<string, Exception>();

			// True means the header succeeded and its data file may be fetched;
			// a header failure sets it false and the matching data download is skipped.
			var somHeaderLoaded     = true;
			var libraryHeaderLoaded = true;

			try
			{
				this.SomHeader = await _spectralFileRetriever.SomHeader( _boxId, this.ClassGroup );
				await SomHeader.ReadAsStream( cancellationToken ); // ensure the data will be downloaded
			}
			catch ( Exception ex )
			{
				somHeaderLoaded = false;
				exceptions.Add( "Som Header", ex );
			}

			try
			{
				// Cleared first so the catch can tell a failed retrieval (the property is still
				// null) from a failed read of a file that was retrieved.
				this.LibraryHeader = null;
				this.LibraryHeader = await _spectralFileRetriever.LibraryHeader( _boxId, this.ClassGroup );
				await this.LibraryHeader.ReadAsStream( cancellationToken ); // ensure the data will be downloaded
			}
			catch ( Exception ex )
			{
				libraryHeaderLoaded = false;
				if ( this.LibraryHeader == null )
					exceptions.Add( "Download Library Header", ex );
				else
					exceptions.Add( "Read Library Header", ex );
			}

			// When the header failed, the data step is skipped and adds no entry of its own; for
			// example, a failed SOM header leaves only "Som Header" in the dictionary.
			if ( somHeaderLoaded )
			{
				try
				{
					this.SomData = await _spectralFileRetriever.SomData( _boxId, this.ClassGroup );
					await SomData.ReadAsStream( cancellationToken ); // ensure the data will be downloaded
				}
				catch ( Exception ex )
				{
					exceptions.Add( "Som Data", ex );
				}
			}

			if ( libraryHeaderLoaded )
			{
				try
				{
					this.LibraryData = await _spectralFileRetriever.LibraryData( _boxId, this.ClassGroup );
					await this.LibraryData.ReadAsStream( cancellationToken ); // ensure the data will be downloaded
				}
				catch ( Exception ex )
				{
					exceptions.Add( "Library Data", ex );
				}
			}

			// Thrown only at the end, so one failure does not stop the other branch, and the
			// properties set before it stay filled.
			if ( exceptions.Count > 0 )
				throw new DownloadSpectralDataForClassGroupException( exceptions );
		}
	}
}
