/*
 * Base type for box display filters, which pairs a per-box predicate with an async setup step that
 * receives the app state and a borehole id, plus a name, a priority and a permission check.
 */
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;
using static Mitatix.App.Common.Components.NavigationState;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public abstract class BoxDisplayFilter
    {
        public abstract string Name { get; }

        public abstract int SelectionPriority { get; }

        public abstract FilterFunction Filter { get; }

        public abstract FilterInitializeFunction Init { get; }

        public abstract bool IsAvailable(EditingState editingState, ProjectPermissionSet permissionSet);
    }
}
