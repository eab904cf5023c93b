/*
 * Parameterless message that clears the project selection, typed by its class name.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Messages
{
	public class UnselectProject : Message
	{
		public const string Type = nameof(UnselectProject);
		public UnselectProject() : base(Type)
		{
		}
	}
}
