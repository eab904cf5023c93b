/*
 * Message that reports a failed masking-lock fetch for a box, carrying the caught exception;
 * TrayLockState clears its in-flight flag when it sees this type.
 */
namespace Mitatix.App.Common.Components.Masking.Locks.Messages
{
    using System;

    using Mitatix.App.Common.Redux;

    public class FetchBoxMaskLockFailed : Message
    {
        public FetchBoxMaskLockFailed(
            string boxId,
            Exception exception)
            : base(Type)
        {
            this.BoxId = boxId;
            this.Exception = exception;
        }

        public string BoxId { get; }
        public Exception Exception { get; }

        public const string Type = "FetchBoxMaskLockFailed";
    }
}
