/*
 * Message dispatched when a box masking-lock fetch begins; TrayLockState sets IsRequestingLock on
 * it, which makes later fetch actions return early.
 */
namespace Mitatix.App.Common.Components.Masking.Locks.Messages
{
    using Mitatix.App.Common.Redux;

    public class FetchBoxMaskLockStarted : Message
    {
        public FetchBoxMaskLockStarted(string boxId)
            : base(Type)
        {
            this.BoxId = boxId;
        }

        public const string Type = "FetchBoxMaskLockStarted";

        public string BoxId { get; }

        /// <summary>
        /// Fixed status text, the same for every box.
        /// </summary>
        public string InfoMessage { get; } = $"Acquiring lock for box mask editing";
    }
}
