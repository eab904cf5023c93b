/*
 * Carries the version string returned by ApplyUpdate; the reducer stores it and restarts the
 * post-update launch counter.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
	public class ApplyAppUpdateSuccess : Message
	{
		public const string Type = "ApplyAppUpdateSuccess";

		public ApplyAppUpdateSuccess(string newVersion) : base(Type)
		{
			NewVersion = newVersion;
		}

		public string NewVersion { get; }
	}
}
