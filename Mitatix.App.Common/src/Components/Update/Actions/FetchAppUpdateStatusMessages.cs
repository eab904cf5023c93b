/*
 * Messages that mark the phases of the app update check, each passing its own class name as the
 * message type. Unlike the report failure message, the error message here derives from plain
 * Message and keeps its exception in a settable property.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
	public class FetchAppUpdateStatusStarted : Message
	{
		public new const string Type = nameof(FetchAppUpdateStatusStarted);

		public FetchAppUpdateStatusStarted()
			: base(nameof(FetchAppUpdateStatusStarted))
		{
		}
	}

	public class FetchAppUpdateStatusError : Message
	{
		public new const string Type = nameof(FetchAppUpdateStatusError);

		public FetchAppUpdateStatusError(Exception exception)
			: base(nameof(FetchAppUpdateStatusError))
		{
			Exception = exception;
		}

		public Exception Exception { get; set; }
	}

	public class FetchAppUpdateStatusSuccess : Message
	{
		public new const string Type = nameof(FetchAppUpdateStatusSuccess);

		/// <summary>
		/// Both results of one check travel in a single message, so a reducer gets the flag and the
		/// notes together.
		/// </summary>
		public FetchAppUpdateStatusSuccess(string releaseNotes, bool isUpdateAvailable) : base(nameof(FetchAppUpdateStatusSuccess))
		{
			ReleaseNotes = releaseNotes;
			IsUpdateAvailable = isUpdateAvailable;
		}

		public string ReleaseNotes { get; }

		public bool IsUpdateAvailable { get; }
	}
}
