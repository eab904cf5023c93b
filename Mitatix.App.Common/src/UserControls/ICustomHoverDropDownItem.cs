/*
 * An item in a custom hover drop-down that exposes only its title text.
 */
namespace Mitatix.App.Common.UserControls
{
    public interface ICustomHoverDropDownItem
    {
        string Title { get; }
    }
}
