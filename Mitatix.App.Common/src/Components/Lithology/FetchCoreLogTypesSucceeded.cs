/*
 * Message carrying the core log types from a successful fetch, stamped with the given date or, by
 * default, the local construction time.
 */
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.Lithology
{
	public class FetchCoreLogTypesSucceeded : Message
	{
		public const string Type = "FetchCoreLogTypesSucceeded";

		public FetchCoreLogTypesSucceeded(IReadOnlyCollection<CoreLogTypeDTO> coreLogTypes, DateTime date)
			: base(Type)
		{
			CoreLogTypes = coreLogTypes;
			Date = date;
		}

		public FetchCoreLogTypesSucceeded(IReadOnlyCollection<CoreLogTypeDTO> coreLogTypes) : this(coreLogTypes, DateTime.Now) { }

		/// <summary>
		/// Holds the collection reference as passed; FetchCoreLogTypes supplies a freshly built
		/// list.
		/// </summary>
		public IReadOnlyCollection<CoreLogTypeDTO> CoreLogTypes { get; }

		public DateTime Date { get; }
	}
}
