/*
 * Message carrying the exception from a failed tutorial fetch; the reducer keeps only its Message
 * text.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchTutorialsFailed : Message
	{
		public const string Type = "FetchTutorialsFailed";
		public FetchTutorialsFailed(Exception exception) : base(Type)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}
