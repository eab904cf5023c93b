/*
 * Message carrying the exception from a failed project fetch, tagged with its class name as type.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Messages
{
	public class FetchProjectsFailed : Message
	{
		public const string Type = nameof(FetchProjectsFailed);
		public FetchProjectsFailed(Exception exception) : base(Type)
		{
			Exception = exception;
		}

		public Exception Exception { get; set; }
	}
}
