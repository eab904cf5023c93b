/*
 * Anything whose enabled state can be both read and set.
 */
namespace Mitatix.App.Common.ViewModels.Actions
{
    public interface ICanEnable
    {
        bool IsEnabled { get; set; }
    }
}
