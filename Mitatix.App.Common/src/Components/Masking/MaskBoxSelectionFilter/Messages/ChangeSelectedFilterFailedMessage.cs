/*
 * Carries the exception from a failed filter change. MaskBoxDisplayFilterState stores it, which
 * makes HasError true, and the view model then shows it in a dialog.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages
{
    public class ChangeSelectedFilterFailedMessage : Message
    {
        public const string Type = "ChangeSelectedFilterFailedMessage";
        public ChangeSelectedFilterFailedMessage(Exception exception) : base(Type)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
