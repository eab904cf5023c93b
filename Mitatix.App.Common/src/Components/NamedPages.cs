namespace Mitatix.App.Common.Components
{
	/// <summary>
	/// Names of the pages that NavigationState.PageName holds.
	/// </summary>
	public static class NamedPages
	{
		public static class MosaicSummary
		{
			public const string Name = nameof(MosaicSummary);
		}

		public static class MosaicGuide
		{
			public const string Name = nameof(MosaicGuide);
		}

		public static class MosaicReport
		{
			public const string Name = nameof(MosaicReport);
		}
	}
}
