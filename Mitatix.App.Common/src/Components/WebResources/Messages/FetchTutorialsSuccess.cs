/*
 * Message carrying the fetched tutorial sequence, which the reducer copies into the state's
 * tutorial list.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchTutorialsSuccess : Message
	{
		public const string Type = "FetchTutorialsSuccess";

		/// <summary>
		/// A null sequence is allowed; the reducer stores an empty list for it.
		/// </summary>
		public FetchTutorialsSuccess(IEnumerable<WebResource> webResource) : base(Type)
		{
			WebResource = webResource;
		}

		public IEnumerable<WebResource> WebResource { get; }
	}
}
