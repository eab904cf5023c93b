/*
 * Bundles a configured layer with an object callback for a print command.
 */
using System;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.ViewModels
{
	public class PrintCommandParams
	{
		public Action<object> PrintCommandCallback { get; set; }
		public ConfiguredLayer Layer { get; set; }
	}
}
