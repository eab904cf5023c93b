/*
 * Parameterless message marking the start of a project fetch, typed by its class name.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Messages
{
	public class FetchProjectsStarted : Message
	{
		public const string Type = nameof(FetchProjectsStarted);
		public FetchProjectsStarted() : base(Type)
		{
		}
	}
}
