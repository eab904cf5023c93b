/*
 * Message announcing that a spectral download job was started for a class group within a box. It
 * carries the project, borehole and box ids, the class group, and the job instance itself. The
 * name passed to the base is the same text as the Type constant.
 */
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages
{
	public class DownloadSpectralDataStarted : Message, IBoreholeSpecific, IBoxSpecific
	{
		public const string Type = "DownloadSpectralDataStarted";

		public DownloadSpectralDataStarted( string projectId, string boreholeId, string boxId, MultiSomClassGroup classGroup, IJob job )
			: base( "DownloadSpectralDataStarted" )
		{
			ProjectId              = projectId;
			BoreholeId             = boreholeId;
			BoxId                  = boxId;
			MultiSomClassGroup     = classGroup;
			Job                    = job;
		}

		public IJob                 Job                { get; }
		public MultiSomClassGroup MultiSomClassGroup { get; }
		public string               BoxId              { get; }
		public string               BoreholeId         { get; }
		public string               ProjectId          { get; }
	}
}
