/*
 * Message carrying the fetched web resource sequence, which the reducer copies into the state's
 * web resource list.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchWebResourcesSuccess : Message
	{
		public const string Type = "FetchWebResourcesSuccess";

		/// <summary>
		/// A null sequence is allowed; the reducer stores an empty list for it.
		/// </summary>
		public FetchWebResourcesSuccess(IEnumerable<WebResource> webResource) : base(Type)
		{
			WebResource = webResource;
		}

		public IEnumerable<WebResource> WebResource { get; }
	}
}
