/*
 * Reads image product hierarchies and product files from the file management microservice by
 * building relative URLs. Hierarchy reads go through the request interface and then stamp every
 * subsection with its sensor enum, section name and sensor name. The file methods later need that
 * sensor to build per-sensor URLs. Files are fetched through the file retriever, and mosaic
 * generation is started by a save with an empty body.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace IXTADOR.Shared.Services.ImageProduct
{
	public class MicroserviceImageProductHierarchyReadModel : IImageProductHierarchyReadModel, IImageProductDownloader
	{
		private readonly IMicroServiceRequestInterface _requestInterface;
		private readonly IFileRetriever _fileRetriever;

		public MicroserviceImageProductHierarchyReadModel(IMicroServiceRequestInterface requestInterface, IFileRetriever fileRetriever)
		{
			_requestInterface = requestInterface;
			_fileRetriever = fileRetriever;
		}

		public async Task<Cachable<ImageProductHierarchy>> GetProductHierarchyForBorehole(string boreholeId, DateTime? modifiedDate)
		{
			var url = $"filemanagement/v1/imageproduct/borehole/{boreholeId}/mosaic";
			var data = await _requestInterface.Request<ImageProductHierarchy>(url, modifiedDate);
			// The helper returns early when Data is null, so an empty response passes through
			// unchanged.
			AddDataToSubSections(data.Data);
			return data;
		}

		public async Task<ProjectImageProductHierarchy> GetProductHierarchyForProject(ProjectImageProductHierarchyRequest request)
		{
			var url = $"filemanagement/v1/imageproduct/project/{request.ProjectId}";
			var data = await _requestInterface.Post<ProjectImageProductHierarchy, ProjectImageProductHierarchyRequest>(url, request);
			// A null response skips the subsection fill and is returned as null.
			data?.AddDataToSubSections();
			return data;
		}

		private void AddDataToSubSections(ImageProductHierarchy data)
		{
			if (data == null)
				return;
			foreach (var sensor in data.Sensors)
			{
				Sensor sensorType;
				// Unlike the project path, a sensor name that cannot be parsed throws here instead
				// of defaulting to Photo.
				if (!SensorExtensions.TryParseSensor(sensor.Name, out sensorType))
					throw new InvalidCastException($"Sensor {sensor.Name} is invalid.");
				foreach (var section in sensor.Sections)
				{
					foreach (var subSection in section.SubSections)
					{
						subSection.Sensor = sensorType;
						subSection.SectionName = section.Name;
						subSection.SensorName = sensor.Name;
					}
				}
			}
		}

		public async Task<IFile> GetThumbnail(ImageProductSubSection subSection, string boxId)
		{
			// Sensor must already be set on the subsection, as the hierarchy reads do, because its
			// integer value goes into the URL.
			var url = ThumbUrl(boxId, subSection.Sensor, subSection.ProductId);
			return await _fileRetriever.GetFile(url);
		}

		public async Task<IFile> GetProduct(ImageProductSubSection subSection, string boxId)
		{
			var url = NormalUrl(boxId, subSection.Sensor, subSection.ProductId);
			return await _fileRetriever.GetFile(url);
		}

		public async Task<IFile> GetHdProduct(ImageProductSubSection subSection, string boxId)
		{
			// Same URL shape as GetProduct, differing only in using HdProductId.
			var url = NormalUrl(boxId, subSection.Sensor, subSection.HdProductId);
			return await _fileRetriever.GetFile(url);
		}

		/// <summary>
		/// Produces the same path as NormalUrl, with the sensor written as its integer value; a
		/// sensor with value 2 gives .../sensor/2/product/{productId}.
		/// </summary>
		public string HdUrl(string boxId, Sensor sensor, string productId)
			=> $"filemanagement/v1/imageproduct/box/{boxId}/sensor/{(int)sensor}/product/{productId}";

		public string NormalUrl(string boxId, Sensor sensor, string productId)
			=> $"filemanagement/v1/imageproduct/box/{boxId}/sensor/{(int)sensor}/product/{productId}";

		/// <summary>
		/// The thumbnail is the box product path plus a /mosaic suffix, keyed by box rather than by
		/// borehole as in MosaicPath.
		/// </summary>
		public string ThumbUrl(string boxId, Sensor sensor, string productId)
			=> $"filemanagement/v1/imageproduct/box/{boxId}/sensor/{(int)sensor}/product/{productId}/mosaic";

		public async Task<IFile> MosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken, DateTime? modifiedDate)
		{
			var url = MosaicPath(boreholeId, subSection);
			return await _fileRetriever.GetFile(url, modifiedDate);
		}

		/// <summary>
		/// For example, borehole B1, sensor value 3 and product P give
		/// filemanagement/v1/imageproduct/borehole/B1/sensor/3/product/P/mosaic.
		/// </summary>
		public string MosaicPath(string boreholeId, ImageProductSubSection subSection)
		{
			var sensor = (int)subSection.Sensor;
			var productId = subSection.ProductId;
			return $"filemanagement/v1/imageproduct/borehole/{boreholeId}/sensor/{sensor}/product/{productId}/mosaic";
		}

		public async Task UpdateMosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken)
		{
			var sensor = (int)subSection.Sensor;
			var productId = subSection.ProductId;
			var url = $"filemanagement/v1/imageproduct/borehole/{boreholeId}/sensor/{sensor}/product/{productId}/mosaic/generate";
			// Sends an empty body to the MosaicPath-style address with /generate appended, and
			// reads no result back.
			await _requestInterface.SaveData(url, "");
		}
	}
}
