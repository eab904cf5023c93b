/*
 * Settings bag for a confirm dialog: whether Enter accepts and Escape rejects (both on by
 * default), the callbacks for accept, reject and the left button, the button texts and visibility,
 * and an optional size.
 */
using System;

namespace Mitatix.App.Common.ViewModels
{
    public class DialogConfiguration
    {
        public bool EnterAccepts { get; set; } = true;

        public bool EscapeRejects { get; set; } = true;

        public Action OnAccepted { get; set; }

        public Action OnRejected { get; set; }

        public Action OnLeftButton { get; set; }

        public bool ShowLeftButton { get; set; }

        public string LeftButtonText { get; set; } = "CANCEL";

        public string RejectText { get; set; } = "NO";

        public string AcceptText { get; set; } = "YES";

        public bool ShowReject { get; set; } = true;

        public int? Width { get; set; }
        public int? Height { get; set; }
    }
}
