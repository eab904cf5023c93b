using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
	/// <summary>
	/// Information about what the status of product aka image is in a box
	/// </summary>
	public struct BoxProduct
	{
		/// <summary>
		/// IXTADOR Product Id
		/// </summary>
		public string ProductId { get; set; }

		/// <summary>
		/// What camera was used to take the photo
		/// </summary>
		public IXTADOR.Shared.Services.Sensor Sensor { set; get; }

		/// <summary>
		/// Whether the normal image is present
		/// </summary>
		public bool Normal { get; set; }

		/// <summary>
		/// Identifier of the high-definition version; HasHd treats a null, empty or whitespace
		/// value as no HD image, even when HdModified is set.
		/// </summary>
		public string HdId { get; set; }

		///<summary>
		///Whether hdr image is present
		/// </summary>
		public bool HasHd { get { return !string.IsNullOrWhiteSpace(HdId) && HdModified.HasValue; } }

		/// <summary>
		/// Last time we've updated the normal image
		/// </summary>
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? Modified { get; set; }

		/// <summary>
		/// Last time we've updated the hdr cache image
		/// </summary>
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? HdModified { get; set; }

		/// <summary>
		/// Whether the total image needs to be updated
		/// </summary>
		public bool CheckUpdate { get; set; }

		/// <summary>
		/// Whether the hd image needs to be updated
		/// </summary>
		public bool CheckUpdateHD { get; set; }

		/// <summary>
		/// Whether the the thumbnail image needs to be updated
		/// </summary>
		public bool CheckUpdateT { get; set; }

		/// <summary>
		/// Whether the total image needs to be updated
		/// </summary>
		[JsonIgnore]
		public bool ForceUpdate { get; set; }

		/// <summary>
		/// Whether the hd hdi image needs to be updated
		/// </summary>
		[JsonIgnore]
		public bool ForceUpdateHD { get; set; }

		/// <summary>
		/// Whether the thumbnail image needs to be updated
		/// </summary>
		[JsonIgnore]
		public bool ForceUpdateT { get; set; }

	}

	/// <summary>
	/// Recognises the mask products, which are listed by id in two places.
	/// </summary>
	public static class BoxProductExtensions
	{
		/// <summary>
		/// Compares the string id exactly, so " 34" or "034" is not a mask; a null ProductId falls
		/// through and returns false.
		/// </summary>
		public static bool IsCoreMaskImage(this BoxProduct boxProduct)
		{
			switch (boxProduct.ProductId)
			{
				case "34":
				case "35":
				case "249":
					return true;
			}

			return false;
		}

		/// <summary>
		/// Integer form of the same check. Its id list must be kept in step with IsCoreMaskImage,
		/// or the two checks will disagree about the same product.
		/// </summary>
		public static bool IsCoreMask(int productId)
		{
			switch (productId)
			{
				case 34:
				case 35:
				case 249:
					return true;
			}

			return false;
		}
	}
}
