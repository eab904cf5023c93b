/*
 * Store slice for the box display filter that holds the list of offered filters, the selected
 * filter and the last error. Each change to the list or the selection is stamped with DateTime.Now
 * so the view model can detect it. Reduce changes the given instance in place and returns that
 * same instance, and it leaves the state untouched for message types it does not handle.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter
{
    public class MaskBoxDisplayFilterState
    {
        public IEnumerable<BoxDisplayFilter> Filters { get; set; }

        public DateTime FiltersChangedDate { get; set; }

        public BoxDisplayFilter SelectedFilter { get; set; }

        public DateTime SelectedFilterChangedDate { get; set; }

        public Exception Exception { get; set; }

        public bool HasError => Exception != null;

        public static MaskBoxDisplayFilterState Reduce(MaskBoxDisplayFilterState state, Message message)
        {
            switch (message.MessageType)
            {
                // A new selection attempt clears the previous error, so HasError stays false until
                // a failure message arrives.
                case ChangeSelectedFilterStartedMessage.Type:
                    var startedMessage = message.To<ChangeSelectedFilterStartedMessage>();
                    state.Exception = null;
                    break;
                case ChangeSelectedFilterFailedMessage.Type:
                    var changeSelectedFilterFailedMessage = message.To<ChangeSelectedFilterFailedMessage>();
                    state.Exception = changeSelectedFilterFailedMessage.Exception;
                    break;
                // The date is stamped even when the same filter is chosen again, because the view
                // model keys its refresh on the timestamp and not on the filter.
                case ChangedSelectedFilterMessage.Type:
                    var changedSelectedFilterMessage = message.To<ChangedSelectedFilterMessage>();
                    state.SelectedFilter = changedSelectedFilterMessage.SelectedFilter;
                    state.SelectedFilterChangedDate = DateTime.Now;
                    break;
                // The enumerable is stored as received and replaces the whole list.
                case FiltersChanged.Type:
                    var filtersChanged = message.To<FiltersChanged>();
                    state.Filters = filtersChanged.Filters;
                    state.FiltersChangedDate = DateTime.Now;
                    break;
            }

            return state;
        }
    }
}
