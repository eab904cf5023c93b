/*
 * Kinds of update a piece of state can be in. None is 0, so it is the default value.
 */
namespace Mitatix.App.Common.Redux
{
    public enum UpdateActivity
    {
        None,
        Fetch,
        Save,
        Edit,
        Delete,
        BackgroundFetch
    }
}
