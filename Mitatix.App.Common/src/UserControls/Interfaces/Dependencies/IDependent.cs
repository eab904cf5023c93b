/*
 * Something that depends on a base.
 */
namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface IDependent
    {
        IBaseDependency BaseDependency { get; }
    }

    /// <summary>
    /// The generic form declares BaseDependency again with the specific type, which hides the
    /// untyped property.
    /// </summary>
    public interface IDependent<TBase> : IDependent where TBase : IBaseDependency
    {
        new TBase BaseDependency { get; }
    }
}
