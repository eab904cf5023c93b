/*
 * Holds the shared views list together with loading and deleting flags, and updates them from
 * retrieve and delete messages. Reduce changes the given state object in place and returns that
 * same instance. Each handled message stamps ChangedDate with the local time, and unknown messages
 * return the state untouched. Of the data shown, only SharedViews is serialised, because the
 * flags, errors and ChangedDate are marked to be ignored by Json.NET.
 */
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.Settings.Action;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.Settings
{
    public class ManageSharesState
    {
        [JsonIgnoreAttribute]
        public bool Deleting { get; set; }

        [JsonIgnoreAttribute]
        public string DeletingError { get; set; }

        [JsonIgnoreAttribute]
        public bool Loading { get; set; }

        [JsonIgnoreAttribute]
        public string LoadingError { get; set; }

        /// <summary>
        /// True only when a load has finished with an error. For example, Loading false with
        /// LoadingError "timeout" gives true, while a retry that is still loading reads false.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool HasFailed { get { return !Loading && !string.IsNullOrWhiteSpace(LoadingError); } }

        [JsonIgnoreAttribute]
        public DateTime ChangedDate { get; set; }

        public static ManageSharesState Reduce(ManageSharesState state, Message message)
        {
            switch (message.MessageType)
            {
                case DeleteSharedViewSucceeded.Type:
                    var deleteSucceededMessage = message.To<DeleteSharedViewSucceeded>();

                    state.Deleting = false;
                    state.DeletingError = null;
                    // Removes every view whose _id matches the deleted id and assigns a new list
                    // instead of editing the old collection.
                    state.SharedViews = state.SharedViews.Where(x => x._id != deleteSucceededMessage.DeletedId).ToList();

                    state.ChangedDate = DateTime.Now;
                    return state;

                case DeleteSharedViewStarted.Type:
                    state.Deleting = true;
                    state.DeletingError = null;

                    state.ChangedDate = DateTime.Now;
                    return state;

                case DeleteSharedViewFailed.Type:
                    var deleteFailedMessage = message.To<DeleteSharedViewFailed>();

                    state.Deleting = false;
                    // The error text is null when the converted message or its exception is null,
                    // and that null also clears any earlier error.
                    state.DeletingError = deleteFailedMessage?.Exception?.Message;

                    state.ChangedDate = DateTime.Now;
                    return state;

                case RetrieveSharesStarted.Type:
                    state.Loading = true;
                    state.LoadingError = null;

                    state.ChangedDate = DateTime.Now;
                    return state;

                case RetrieveSharesFailed.Type:
                    var fetchFailedMessage = message.To<RetrieveSharesFailed>();

                    state.Loading = false;
                    state.LoadingError = fetchFailedMessage?.Exception?.Message;

                    state.ChangedDate = DateTime.Now;
                    return state;

                case RetrieveSharesSucceeded.Type:
                    var fetchSucceededMessage = message.To<RetrieveSharesSucceeded>();

                    state.Loading = false;
                    state.LoadingError = null;

                    // A null list from the message becomes an empty sequence, so this case never
                    // leaves SharedViews null.
                    state.SharedViews = fetchSucceededMessage.SharedViews?.ToList() ?? Enumerable.Empty<SharedViewDto>();                    

                    state.ChangedDate = DateTime.Now;
                    return state;

                default:
                    return state;
            }
        }

        public IEnumerable<SharedViewDto> SharedViews { get; set; } = new List<SharedViewDto>();
    }
}
