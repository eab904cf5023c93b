namespace Mitatix.App.Common.Components
{
	/// <summary>
	/// The environment the program runs in, held in SettingsState.CurrentEnvironment.
	/// </summary>
	public enum AppEnvironment
	{
		CoreLog
	}
}
