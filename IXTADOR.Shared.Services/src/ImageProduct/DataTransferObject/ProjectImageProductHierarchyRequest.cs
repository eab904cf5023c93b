/*
 * Request body for fetching a project's image product tree, made of the project id plus each
 * borehole and the date its products last changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ImageProduct.DataTransferObject
{
	public class BoreholeAndModifiedDate
	{
		public BoreholeAndModifiedDate() { }
		public BoreholeAndModifiedDate(string boreholeId, DateTime? modifiedDate)
		{
			BoreholeId = boreholeId;
			// A missing date becomes the Unix epoch, so this constructor never leaves the
			// non-nullable date at its default.
			ModifiedDate = modifiedDate ?? UnixTimeExtensions.Epoch;
		}
		public string BoreholeId { get; set; }
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime ModifiedDate { get; set; }
	}

	public class ProjectImageProductHierarchyRequest
	{
		public string ProjectId { get; set; }
		/// <summary>
		/// The list starts out empty rather than null, so callers can add to it straight away.
		/// </summary>
		public List<BoreholeAndModifiedDate> BoreholeProductModifiedDates { get; set; } = new List<BoreholeAndModifiedDate>();
	}
}
