/*
 * Message carrying the exception from a failed web resource fetch; the reducer keeps only its
 * Message text.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchWebResourcesFailed : Message
	{
		public const string Type = "FetchWebResourcesFailed";
		public FetchWebResourcesFailed(Exception exception) : base(Type)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}
