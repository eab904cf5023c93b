/*
 * Debug messages that write update state straight into the reducer. Each dialog state (available,
 * downloading, downloaded, failed, or first launch after an update) can then be shown without a
 * real check or download.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
	public class SetUpdateAvailableDebugTestMessage : Message
	{
		public const string Type = "SetDebugTestMessage";

		public SetUpdateAvailableDebugTestMessage() : base(Type)
		{
		}
	}

	public class SetUpdateDownloadingDebugTestMessage : Message
	{
		public const string Type = "SetUpdateDownloadingDebugTestMessage";

		public SetUpdateDownloadingDebugTestMessage() : base(Type)
		{
		}
	}

	/// <summary>
	/// The reducer records the fixed version string "debug" as the applied update.
	/// </summary>
	public class SetUpdateDownloadSuccessDebugTestMessage : Message
	{
		public const string Type = "SetUpdateDownloadSuccessDebugTestMessage";

		public SetUpdateDownloadSuccessDebugTestMessage() : base(Type)
		{
		}
	}

	public class SetUpdateDownloadErrorDebugTestMessage : Message
	{
		public const string Type = "SetUpdateDownloadErrorDebugTestMessage";

		public SetUpdateDownloadErrorDebugTestMessage(Exception exception) : base(Type)
		{
			Exception = exception;
		}

		/// <summary>
		/// The reducer passes this exception to ApplyUpdate.Failure, as a real failed apply does.
		/// </summary>
		public Exception Exception { get; set; }
	}

    /// <summary>
    /// Sets the launch counter to its full value of 3, as a successful apply does.
    /// </summary>
    public class SetFirstLaunchAfterUpdateFlagDebugMessage : Message
    {
        public const string Type = "SetFirstLaunchAfterUpdateFlagDebugMessage";

        public SetFirstLaunchAfterUpdateFlagDebugMessage() : base(Type)
        {
        }
    }
}
