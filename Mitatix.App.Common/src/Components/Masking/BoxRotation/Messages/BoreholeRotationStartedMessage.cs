/*
 * Message announcing that a borehole-wide rotation begins, carrying the borehole's id, name and
 * the number of boxes about to be rotated; the borehole rotation reducer resets its progress from
 * it and compares successes against BoxCount.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Messages
{
    public class BoreholeRotationStartedMessage : Message
    {
        public const string Type = "BoreholeRotationStartedMessage";

        public BoreholeRotationStartedMessage(string boreholeId, string boreholeName, int boxCount) : base(Type)
        {
            this.BoreholeId = boreholeId;
            this.BoreholeName = boreholeName;
            this.BoxCount = boxCount;
        }

        public string BoreholeId { get; }

        public string BoreholeName { get; }

        public int BoxCount { get; }
    }
}
