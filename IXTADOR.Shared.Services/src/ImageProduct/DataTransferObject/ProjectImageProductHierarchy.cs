/*
 * Holds a whole project's image product tree, where each subsection lists the boreholes it belongs
 * to, and cuts that tree down to one borehole on request. GetProductHierarchyForBorehole first
 * checks that the borehole appears in ModifiedBoreholes. On its first call it fills sensor and
 * section details into every subsection, guarded by a private flag. It then copies only the
 * sensors and sections that still hold a matching subsection. The subsection objects are added by
 * reference, so the project tree and every result share the same instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.ImageProduct.DataTransferObject
{
	public class ProjectImageProductHierarchy
	{
		/// <summary>
		/// Set after the first AddDataToSubSections run, so later borehole lookups on this instance
		/// skip the refill.
		/// </summary>
		private bool _subSectionInfoAdded;
		public string ProjectId { get; set; }
		public List<BoreholeAndModifiedDate> ModifiedBoreholes { get; set; }
		public List<ProjectImageProductSensor> Sensors { get; set; }

		public void AddDataToSubSections()
		{
			foreach (var sensor in Sensors)
			{
				Sensor sensorType;
				// A name that does not parse falls back to Photo here, while the single-borehole
				// read model throws instead.
				if (!SensorExtensions.TryParseSensor(sensor.Name, out sensorType))
					sensorType = Sensor.Photo;
				foreach (var section in sensor.Sections)
				{
					foreach (var subSection in section.SubSections)
					{
						subSection.Sensor = sensorType;
						subSection.SectionName = section.Name;
						subSection.SensorName = sensor.Name ?? "Photo";
					}
				}
			}
		}

		public ImageProductHierarchy GetProductHierarchyForBorehole(string boreholeId)
		{
			if (!ModifiedBoreholes.Any(x => x.BoreholeId == boreholeId))
				return null;
			if (!_subSectionInfoAdded)
			{
				AddDataToSubSections();
				_subSectionInfoAdded = true;
			}
			var data = new ImageProductHierarchy();
			data.Sensors = new List<ImageProductSensor>();
			foreach (var sensor in Sensors)
			{
				var newSensor = new ImageProductSensor();
				newSensor.Sections = new List<ImageProductSection>();
				newSensor.Name = sensor.Name;
				newSensor.DisplayOrder = sensor.DisplayOrder;
				foreach (var section in sensor.Sections)
				{
					var newSection = new ImageProductSection();
					newSection.SubSections = new List<ImageProductSubSection>();
					newSection.Name = section.Name;
					newSection.IsBackground = section.IsBackground;
					foreach (var subSection in section.SubSections)
					{
						// The borehole id must match exactly, because List.Contains uses ordinary
						// string equality.
						if(subSection.Boreholes.Contains(boreholeId))
							newSection.SubSections.Add(subSection);
					}
					if (newSection.SubSections.Count > 0)
						newSensor.Sections.Add(newSection);
				}
				if (newSensor.Sections.Count > 0)
					data.Sensors.Add(newSensor);
			}
			// Returns null when no subsection lists the borehole, the same as when the borehole is
			// not listed as modified.
			return data.Sensors.Count > 0 ? data : null;
		}
	}

	public class ProjectImageProductSensor
	{
		public virtual string Name { get; set; }
		public virtual int DisplayOrder { get; set; }
		public List<ProjectImageProductSection> Sections { get; set; }
	}

	public class ProjectImageProductSection
	{
		public virtual string Name { get; set; }
		public bool IsBackground { get; set; }
		public List<ProjectImageProductSubSection> SubSections { get; set; }
	}

	public class ProjectImageProductSubSection : ImageProductSubSection
	{
		public List<string> Boreholes { get; set; }
	}
}
