namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
	public partial class EditableSeries
	{
		/// <summary>
		/// True while the name, description or range override differ from what was last saved to
		/// the workspace, so a save would change something.
		/// </summary>
		public bool HasScopeSaveEdits
		{
			get
			{
				var savedRange = _workspaceSeries?.Range;
				return !string.Equals(Name, _editedName)
					|| !string.Equals(Description ?? "", _editedDescription ?? "")
					|| OverrideRange != (savedRange != null)
					|| (OverrideRange && (MinValueOverride != savedRange.From || MaxValueOverride != savedRange.To || RangeValuesExcluded != savedRange.IsExcluded));
			}
		}
	}
}
