/*
 * Reducer state that caches borehole records: FetchBoreholesSuccess adds or replaces entries, and
 * any other message returns the state unchanged.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
	/// <summary>
	/// Borehole records as the service lists them, keyed by borehole id.
	/// </summary>
	public class BoreholeLookupState
	{
		public Dictionary<string, Borehole> BoreholeLookup { get; set; } = new Dictionary<string, Borehole>();

		public static BoreholeLookupState Reduce(BoreholeLookupState state, Message message)
		{
			// Updates the passed state in place. A repeated id keeps the last record, and nothing
			// is ever removed.
			if (message.MessageType == FetchBoreholesSuccess.Type)
				foreach (var borehole in message.To<FetchBoreholesSuccess>().Boreholes)
					state.BoreholeLookup[borehole._id] = borehole;
			return state;
		}
	}
}
