/*
 * Reduces per-component state by passing each message first to the share-borehole reducer and then
 * to the pointer reducer, storing each result back on this object.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
    public class ComponentState
    {
        public ShareBoreholeState ShareBoreholeState { get; set; } = new ShareBoreholeState();

        public PointerState PointerState { get; private set; } = new PointerState();

        public static ComponentState Reduce(ComponentState componentState, Message message)
        {
            componentState.ShareBoreholeState = componentState.ShareBoreholeState.Reduce(componentState.ShareBoreholeState, message);
            componentState.PointerState = PointerState.Reduce(componentState.PointerState, message);
            // The input object is updated in place and returned, not copied.
            return componentState;
        }
    }

}
