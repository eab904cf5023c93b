/*
 * Holds one borehole's id and name, with a lowercase copy of the name and a list for lowercase row
 * values, so imported rows can be matched to the borehole without regard to case.
 */
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class BoreholeInfo
	{
		public List<string> LowercasedRowValues { get; } = new List<string>();

		public string BoreholeName { get; }
		public string LowercasedBoreholeName { get; }
		public string BoreholeId { get; }

		public BoreholeInfo(string id, string name)
		{
			BoreholeId = id;
			BoreholeName = name;
			// The lowercase copy is computed once here, so a null name throws at construction.
			LowercasedBoreholeName = name.ToLowerInvariant();
		}
	}
}
