/*
 * Message dispatched after an email result dialog is accepted. It makes the reducer reset the
 * MaskingEmail network item.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.Messages
{
    public class ClearEmailMaskingReport : Message
    {
        public new const string Type = nameof(ClearEmailMaskingReport);

        public ClearEmailMaskingReport() : base(nameof(ClearEmailMaskingReport))
        {
        }
    }
}
