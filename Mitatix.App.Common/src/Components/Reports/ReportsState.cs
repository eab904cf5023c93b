/*
 * Reports part of the app state. Reduce forwards every message to the masker report reducer and
 * returns the same ReportsState object, with its MaskerReport reassigned.
 */
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.Reports.ReportItems;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports
{
	public class ReportsState
	{
		public MaskerReportState MaskerReport { get; set; } = new MaskerReportState();

		public static ReportsState Reduce(ReportsState state, Message message)
		{
			state.MaskerReport = MaskerReportState.Reduce(state.MaskerReport, message);

			return state;
		}
	}
}
