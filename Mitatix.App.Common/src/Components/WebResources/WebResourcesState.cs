/*
 * Holds the tutorial and web resource lists, with a separate loading flag and error text for each
 * fetch and combined views of both. Reduce applies the six fetch messages by mutating the given
 * instance and returning it. Other message types pass through unchanged. Only the two lists are
 * serialized; flags, errors and the change time are JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.WebResources.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.WebResources
{
	public class WebResourcesState
	{
		public IEnumerable<WebResource> WebResourcesList { get; set; } = new List<WebResource>();
		public IEnumerable<WebResource> TutorialList { get; set; } = new List<WebResource>();

		[JsonIgnore]
		public bool Loading => LoadingTutorials || LoadingWebResources;

		[JsonIgnore]
		public bool LoadingTutorials { get; set; }

		[JsonIgnore]
		public bool LoadingWebResources { get; set; }

		[JsonIgnore]
		public string LoadingError => LoadingTutorialsError ?? LoadingWebResourcesError;

		[JsonIgnore]
		public string LoadingTutorialsError { get; set; }

		[JsonIgnore]
		public string LoadingWebResourcesError { get; set; }


		[JsonIgnore]
		public bool HasFailed => !Loading && !String.IsNullOrWhiteSpace(LoadingError);

		[JsonIgnore]
		public bool HasFailedTutorials => !LoadingTutorials && !String.IsNullOrWhiteSpace(LoadingTutorialsError);

		[JsonIgnore]
		public bool HasFailedWebResources => !LoadingWebResources && !String.IsNullOrWhiteSpace(LoadingWebResourcesError);

		[JsonIgnore]
		public DateTime ChangedDate { get; set; }

		public static WebResourcesState Reduce(WebResourcesState state, Message message)
		{
			switch (message.MessageType)
			{
				case FetchWebResourcesStarted.Type:
					// Starting clears the previous error so a retry isn't shown as failed.
					state.LoadingWebResources = true;
					state.LoadingWebResourcesError = null;
					state.ChangedDate = DateTime.Now;
					return state;
				case FetchWebResourcesFailed.Type:
				{
					var fail = message.To<FetchWebResourcesFailed>();
					state.LoadingWebResources = false;
					// A null message or exception leaves the error null, so HasFailedWebResources
					// stays false.
					state.LoadingWebResourcesError = fail?.Exception?.Message;
					state.ChangedDate = DateTime.Now;
					return state;
				}
				case FetchWebResourcesSuccess.Type:
				{
					var success = message.To<FetchWebResourcesSuccess>();
					state.LoadingWebResources = false;
					state.LoadingWebResourcesError = null;
					// ToList copies the sequence into a new list, so the state doesn't depend on
					// the source enumerable afterwards; a null sequence becomes empty.
					state.WebResourcesList = success.WebResource?.ToList() ??
					                         System.Linq.Enumerable.Empty<WebResource>();
					state.ChangedDate = DateTime.Now;
					return state;
				}
				case FetchTutorialsStarted.Type:
					state.LoadingTutorials = true;
					state.LoadingTutorialsError = null;
					state.ChangedDate = DateTime.Now;
					return state;
				case FetchTutorialsFailed.Type:
				{
					var fail = message.To<FetchTutorialsFailed>();
					state.LoadingTutorials = false;
					state.LoadingTutorialsError = fail?.Exception?.Message;
					state.ChangedDate = DateTime.Now;
					return state;
				}
				case FetchTutorialsSuccess.Type:
				{
					var success = message.To<FetchTutorialsSuccess>();
					state.LoadingTutorials = false;
					state.LoadingTutorialsError = null;
					state.TutorialList = success.WebResource?.ToList() ??
					                     System.Linq.Enumerable.Empty<WebResource>();
					state.ChangedDate = DateTime.Now;
					return state;
				}
				default:
					return state;
			}
		}
	}
}
