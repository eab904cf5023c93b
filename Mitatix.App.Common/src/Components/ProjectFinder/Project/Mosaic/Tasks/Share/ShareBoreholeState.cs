using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeState" />
    /// </summary>
    public class ShareBoreholeState
    {
        /// <summary>
        /// Gets or sets a value indicating whether IsBusy.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Gets or sets the ErrorMessage.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the ShareUrl.
        /// </summary>
        public string ShareUrl { get; set; }

        /// <summary>
        /// Gets a value indicating whether HasFailed.
        /// </summary>
        public bool HasFailed => !this.IsBusy && !string.IsNullOrWhiteSpace(this.ErrorMessage);

        /// <summary>
        /// Gets a value indicating whether HasShared.
        /// </summary>
        public bool HasShared => !this.IsBusy && !string.IsNullOrWhiteSpace(this.ShareUrl);

        /// <summary>
        /// Gets or sets the ChangedDate.
        /// </summary>
        public DateTime ChangedDate { get; set; }

        /// <summary>
        /// Reduce state - pref this is dont via immutalbe state objects but for 2 variables it was just not worth it.
        /// </summary>
        /// <param name="state">The state<see cref="ShareBoreholeState"/>.</param>
        /// <param name="message">The message<see cref="Message"/>.</param>
        /// <returns>The <see cref="ShareBoreholeState"/>.</returns>
        public ShareBoreholeState Reduce(ShareBoreholeState state, Message message)
        {
            // Mutates and returns the same instance; unknown message types leave the state
            // untouched.
            switch (message.MessageType)
            {
                case ShareBoreholeViewStarted.Type:
                    // Clearing the old URL and error here keeps HasShared and HasFailed false
                    // while the share runs.
                    state.IsBusy = true;
                    state.ErrorMessage = null;
                    state.ShareUrl = null;
                    state.ChangedDate = DateTime.Now;
                    break;
                case ShareBoreholeViewFailed.Type:
                    var failed = message.To<ShareBoreholeViewFailed>();
                    state.IsBusy = false;
                    // A missing message or exception yields a null error, so HasFailed stays false
                    // even though the share failed.
                    state.ErrorMessage = failed?.Exception?.Message;
                    state.ShareUrl = null;
                    state.ChangedDate = DateTime.Now;
                    break;
                case ShareBoreholeViewSuccess.Type:
                    var success = message.To<ShareBoreholeViewSuccess>();
                    state.IsBusy = false;
                    state.ErrorMessage = null;
                    // A null or blank URL from the server leaves HasShared false despite the
                    // success message.
                    state.ShareUrl = success.ShareUrl;
                    state.ChangedDate = DateTime.Now;
                    break;
                case ShareBoreholeViewClosed.Type:
                    state.IsBusy = false;
                    state.ErrorMessage = null;
                    state.ShareUrl = null;
                    state.ChangedDate = DateTime.Now;
                    break;
            }

            return state;
        }
    }
}
