namespace Mitatix.App.Common.Components.Settings
{
	/// <summary>
	/// Values the program's configuration settings take.
	/// </summary>
	public static class AppConfig
	{
		public static class AppControl
		{
			/// <summary>
			/// SettingsState.WebReportsType when the web reports depend on the active project's
			/// location, so one fetched list stays until the project changes.
			/// </summary>
			public const string WEB_RESOURCES_TYPE_FROM_ACTIVE_PROJECT_LOCATION = "FromActiveProjectLocation";
		}
	}
}
