/*
 * A background download job fetches one image product for a given box through the image-product
 * downloader. When the product exists, it stores the product's local path and modification date on
 * the inherited FilePath and DateModified members. If the product is missing, the job ends early
 * and those members are not set.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager.Jobs;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs
{
	public class DownloadNormalImage :BaseFileDownloadJob
	{
		private readonly IImageProductDownloader _fileProvider;
		private readonly string _boxId;

		public DownloadNormalImage(ImageProductSubSection product, IImageProductDownloader fileProvider, string boxId) : base(product, JobPriority.High, JobType.Normal)
		{
			_fileProvider = fileProvider;
			_boxId = boxId;
		}

		protected override async Task Run(CancellationToken cancellationToken)
		{
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				var file = await _fileProvider.GetProduct(Product,_boxId);
				if (file == null)
					return;
				cancellationToken.ThrowIfCancellationRequested();
				FilePath = await file.Path(cancellationToken);
				DateModified = file.DateModified;
			}
			catch(HttpRequestException e)
			{
				// A not-found HTTP response counts as no product, so the job finishes quietly. Any
				// other HTTP error is rethrown to whatever runs the job.
				if (!e.Message.StartsWith("Not Found") && !e.Message.Contains("404"))
					throw;
				
			}
		}
	}
}
