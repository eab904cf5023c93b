/*
 * Message reporting a failed core log type fetch, holding the exception and a timestamp that
 * defaults to the local time of construction.
 */
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.Lithology
{
	public class FetchCoreLogTypesFailed : Message
	{
		public const string Type = "FetchCoreLogTypesFailed";

		public FetchCoreLogTypesFailed(Exception exception, DateTime date)
			: base(Type)
		{
			Exception = exception;
			Date = date;
		}

		public FetchCoreLogTypesFailed(Exception exception) : this(exception, DateTime.Now) { }

		/// <summary>
		/// Unlike Date, this stays settable.
		/// </summary>
		public Exception Exception { get; set; }

		public DateTime Date { get; }
	}
}
