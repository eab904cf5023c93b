using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources
{
	/// <summary>
	/// Bindable web report entry: shown and opened like a tutorial entry, and also keeps the
	/// server resource it was built from and that server's base address.
	/// </summary>
	public class WebResourceReport : Tutorials
	{
		public WebResourceReport(IStore<AppState> store) : base(store)
		{
		}

		public WebResource WebReportServerResource { get; set; }

		public string BaseServerUrl { get; set; }
	}
}
