/*
 * Marks an object as belonging to one core log type, identified by a string key.
 */
namespace Mitatix.App.Common.Components.Lithology
{
    public interface ICoreLogTypeSpecific
    {
        string TypeKey { get; }
    }
}
