/*
 * Plain data shapes for one borehole's image product tree, where a hierarchy holds sensors, each
 * sensor holds sections, and each section holds subsections.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.ImageProduct.DataTransferObject
{
	public class ImageProductHierarchy
	{
		public List<ImageProductSensor> Sensors { get; set; }
	}

	public class ImageProductSensor
	{
		public virtual string Name { get; set; }
		/// <summary>
		/// Copied from the project-level sensor when a per-borehole hierarchy is cut from a project
		/// tree.
		/// </summary>
		public virtual int DisplayOrder { get; set; }
		public List<ImageProductSection> Sections { get; set; }
	}

	public class ImageProductSection
	{
		public virtual string Name { get; set; }
		public bool IsBackground { get; set; }
		public List<ImageProductSubSection> SubSections { get; set; }
	}
}
