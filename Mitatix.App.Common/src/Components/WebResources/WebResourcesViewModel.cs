/*
 * Empty internal class with only a parameterless constructor and no state.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources
{
	internal class WebResourcesViewModel
	{
		public WebResourcesViewModel()
		{
		}
	}
}
