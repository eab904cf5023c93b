/*
 * Message marking the start of a core log type fetch, stamped with the given date or, by default,
 * the local construction time.
 */
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.Lithology
{
	public class FetchCoreLogTypesStarted : Message
	{
		public const string Type = "FetchCoreLogTypesStarted";

		public FetchCoreLogTypesStarted(DateTime date)
			: base(Type)
		{
			Date = date;
		}

		public FetchCoreLogTypesStarted() : this(DateTime.Now) { }

		public DateTime Date { get; }
	}
}
