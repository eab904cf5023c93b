/*
 * A numeric value paired with the text of its unit.
 */
namespace Mitatix.App.Common.UserControls
{
    public interface IMeasurable
    {
        double Value { get; }

        string Unit { get; }
    }
}
