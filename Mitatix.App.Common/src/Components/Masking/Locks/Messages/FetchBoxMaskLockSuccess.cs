/*
 * Message that carries the lock data fetched for a box, with the box and borehole ids and the
 * local time at dispatch; TrayLockState clears its in-flight flag on it.
 */
namespace Mitatix.App.Common.Components.Masking.Locks.Messages
{
    using System;

    using IXTADOR.Shared.Services.Locks;
    using Mitatix.App.Common.Redux;

    public class FetchBoxMaskLockSuccess : Message
    {
        public FetchBoxMaskLockSuccess(
            string boxId,
            string boreholeId,
            IBoxLockData lockData,
            DateTime messageTime)
            : base(Type)
        {
            this.BoxId = boxId;
            this.BoreholeId = boreholeId;
            this.LockData = lockData;
            this.MessageTime = messageTime;
        }

        public const string Type = "FetchBoxMaskLockSuccess";

        public IBoxLockData LockData { get; }

        public string BoxId { get; }

        /// <summary>
        /// Set by the fetch action from DateTime.Now, so it is local time.
        /// </summary>
        public DateTime MessageTime { get; }

        /// <summary>
        /// Unlike the other properties, this one can still be reassigned within the assembly after
        /// construction.
        /// </summary>
        public string BoreholeId { get; internal set; }
    }
}
