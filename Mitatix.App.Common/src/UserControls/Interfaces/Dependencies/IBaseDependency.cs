/*
 * Something others can depend on, identified only by its Name.
 */
namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface IBaseDependency
    {
        string Name { get; }
    }
}
