using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components
{
	/// <summary>
	/// Borehole records as the service lists them, keyed by borehole id.
	/// </summary>
	public class BoreholeLookupState
	{
		public Dictionary<string, Borehole> BoreholeLookup { get; set; } = new Dictionary<string, Borehole>();
	}
}
