/*
 * Per-tray outcome of a QA/QC override upload. It copies every identifying field from its tray and
 * adds the product id used, plus the exception when the upload failed.
 */
using System;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class TrayQaqcSubmitResult : TrayQaqcIdentifier
    {
        public Exception Exception { get; set; }

        public int? ProductId { get; set; }

        /// <summary>
        /// Success form, in which Exception stays null.
        /// </summary>
        public TrayQaqcSubmitResult(
            TrayQaqcIdentifier tray,
            int? productId)
        {
            ProjectId = tray.ProjectId;
            BoreholeId = tray.BoreholeId;
            BoxId = tray.BoxId;
            Sensor = tray.Sensor;
            EditingState = tray.EditingState;
            Qaqc = tray.Qaqc;
            ProductId = productId;
        }

        /// <summary>
        /// Failure form, in which ProductId may still be set when the error came after the product
        /// lookup.
        /// </summary>
        public TrayQaqcSubmitResult(
            TrayQaqcIdentifier tray,
            int? productId,
            Exception exception)
        {
            ProjectId = tray.ProjectId;
            BoreholeId = tray.BoreholeId;
            BoxId = tray.BoxId;
            Sensor = tray.Sensor;
            EditingState = tray.EditingState;
            Qaqc = tray.Qaqc;
            ProductId = productId;
            Exception = exception;
        }
    }
}
