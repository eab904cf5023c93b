namespace Mitatix.App.Common.Components
{
	/// <summary>
	/// The section of the program being shown, held in NavigationState.CurrentNavigationOption.
	/// </summary>
	public enum NavigationOptions
	{
		Workspaces
	}
}
