/*
 * Whether a workspace is created new or as a copy.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    public enum CreateWorkspaceOptions
    {
        New,
        Copy
    }
}
