/*
 * Extends the QAQC box layer with a mask image, and checks the mask for errors before offering
 * quick pass. MaskUri and SetImageQuality replace Mask, and a new path or quality clears
 * _processingDone. The next UpdateMaskErrors then runs ICoreMaskImageService.IssueCount on a
 * background task. The result sets HasMaskErrors, CanQuicklyPassQaqc and the tool tips. A failed
 * count clears the flag again so a later call retries. _lockObj makes claiming a check atomic, so
 * overlapping calls run it once per mask.
 */
using System.Linq.Expressions;
using Mitatix.App.Common.Components.Masking.Image;
using Mitatix.App.Common.Services.Image;
using System;
using System.IO;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public sealed class MaskingBoxLayer : BoxLayerWithQaqcAndDimensions
    {
        ICoreMaskImageService _coreMaskImageService;
        public MaskingBoxLayer(IBoxLayerActions boxLayerActionContainer,
            ICoreMaskImageService coreMaskImageService)
            : base(boxLayerActionContainer)
        {
            _coreMaskImageService = coreMaskImageService;
        }

        string _maskUri;
        public string MaskUri
        {
            get { return _maskUri; }
            set
            {
                // HasMask is raised both before and after Mask is replaced.
                if (_maskUri == value) return;
                _maskUri = value;
                RaisePropertyChanged(() => HasMask);
                RaisePropertyChanged(() => MaskUri);

                // This updates the mask path while we wait for new mask data.
                Mask = Mask?.WithPath(_maskUri);


                RaisePropertyChanged(() => HasMask);
            }
        }

        MaskedConfiguredLayer _forMaskedConfiguredLayer;
        public MaskedConfiguredLayer ForMaskedConfiguredLayer
        {
            get { return _forMaskedConfiguredLayer; }
            set
            {
                if (Equals(_forMaskedConfiguredLayer, value)) return;
                // Also sets the base ForConfiguredLayer to the same object, keeping both views of
                // the layer consistent.
                ForConfiguredLayer = value;
                _forMaskedConfiguredLayer = value;
                RaisePropertyChanged(() => ForMaskedConfiguredLayer);
                RaisePropertyChanged(() => ForConfiguredLayer);
            }
        }
        /// <summary>
        /// Starts with a null path and no quality rather than a null model.
        /// </summary>
        ImageDisplayModel _maskDisplayModel = new ImageDisplayModel(null, DisplayQuality.None);
        public ImageDisplayModel Mask
        {
            get { return _maskDisplayModel; }
            set
            {
                if (Equals(_maskDisplayModel, value))
                    return;
                // A new path or quality is a new mask to check; the same one keeps its result.
                if (_maskDisplayModel?.Path != value?.Path || _maskDisplayModel?.Quality != value?.Quality)
                    _processingDone = false;
                _maskDisplayModel = value;
                RaisePropertyChanged(() => Mask);
                RaisePropertyChanged(() => Mask);
            }
        }

        /// <summary>
        /// Keeps the current mask path but applies the new quality. The changed quality resets the
        /// check, so UpdateMaskErrors reruns it for the new image.
        /// </summary>
        public override void SetImageQuality(DisplayQuality displayQuality)
        {
            base.SetImageQuality(displayQuality);
            Mask = new ImageDisplayModel(Mask?.Path, displayQuality);
            UpdateMaskErrors();
        }

        public bool HasMask
        {
            // Depends only on MaskUri, not on whether Mask has a path.
            get { return MaskUri != null; }
        }

        /// <summary>
        /// True until a completed check finds errors.
        /// </summary>
        bool _canQuicklyPassQaqc = true;

        public bool CanQuicklyPassQaqc
        {
            get { return _canQuicklyPassQaqc; }
            private set
            {
                if (_canQuicklyPassQaqc == value) return;
                _canQuicklyPassQaqc = value;
                RaisePropertyChanged(() => CanQuicklyPassQaqc);
            }
        }

        bool _hasMaskErrors;

        public bool HasMaskErrors
        {
            get { return _hasMaskErrors; }
            private set
            {
                if (_hasMaskErrors == value) return;
                _hasMaskErrors = value;
                RaisePropertyChanged(() => HasMaskErrors);
            }
        }

        string _errorToolTipText;

        public string ErrorToolTipText
        {
            get { return _errorToolTipText; }
            private set
            {
                if (string.Equals(_errorToolTipText, value)) return;
                _errorToolTipText = value;
                RaisePropertyChanged(() => ErrorToolTipText);
            }
        }

        bool _processing;

        public bool Processing
        {
            get { return _processing; }
            private set
            {
                if (_processing == value) return;
                _processing = value;
                RaisePropertyChanged(() => Processing);
            }
        }

        /// <summary>
        /// Starts with the finished text, because no check has begun yet.
        /// </summary>
        string _quicklyPassQaqcToolTip = ProcessingDoneToolTip;
        public string QuicklyPassQaqcToolTip
        {
            get { return _quicklyPassQaqcToolTip; }
            private set
            {
                if (string.Equals(_quicklyPassQaqcToolTip, value)) return;
                _quicklyPassQaqcToolTip = value;
                RaisePropertyChanged(() => QuicklyPassQaqcToolTip);
            }
        }

        const string ProcessingDoneToolTip = "Quickly pass sensor's QAQC state?";
        const string ProcessingInProgressToolTip = "Checking the mask for errors";
        const string ProcessingErrorToolTip = "An error occurred while processing mask";

        object _lockObj = new object();
        /// <summary>
        /// This is set once a check has been claimed. It is reset when the check fails or the mask
        /// path or quality changes, so a successful check is repeated only for a new mask.
        /// </summary>
        volatile bool _processingDone;

        /// <summary>
        /// Does nothing unless the quick-pass button is visible and a mask exists. While a check is
        /// pending, it shows progress right away on the calling thread, and the count itself runs
        /// off that thread.
        /// </summary>
        public void UpdateMaskErrors()
        {
            if (!ShowQuicklyPassQaqcButton || !HasMask) return;
            if (!_processingDone)
            {
                Processing = true;
                QuicklyPassQaqcToolTip = ProcessingInProgressToolTip;
                // The setters only notify on change, so these extra notifications make sure views
                // refresh even when the values were already set.
                RaisePropertyChanged(() => Processing);
                RaisePropertyChanged(() => QuicklyPassQaqcToolTip);
            }
            // The continuation runs whatever the outcome, so views re-read every result property
            // after each attempt, including one skipped because the check was already claimed.
            Task.Run(() => ProcessMaskIssueCount())
                .ContinueWith(task =>
                {
                    RaisePropertyChanged(() => CanQuicklyPassQaqc);
                    RaisePropertyChanged(() => HasMaskErrors);
                    RaisePropertyChanged(() => ErrorToolTipText);
                    RaisePropertyChanged(() => Processing);
                    RaisePropertyChanged(() => QuicklyPassQaqcToolTip);
                });
        }

        void ProcessMaskIssueCount()
        {
            // Test and set happen under the lock, so of two overlapping calls only one runs the
            // count. The flag is volatile so that resets made outside the lock are seen.
            lock (_lockObj)
            {
                if (_processingDone)
                    return;
                _processingDone = true;
            }
            Processing = true;
            int? issueCount = null;
            try
            {
                // Any exception from the service leaves the count null, which is treated as a
                // failure below.
                issueCount = _coreMaskImageService.IssueCount(this.Mask);
            }
            catch (Exception)
            {
            }

            // For example, a count of 3 sets HasMaskErrors true, CanQuicklyPassQaqc false and the
            // text "Mask has 3 errors". A count of 0 allows quick pass.
            if (issueCount != null)
            {
                HasMaskErrors = issueCount > 0;
                CanQuicklyPassQaqc = !HasMaskErrors;
                ErrorToolTipText = $"Mask has {issueCount} errors";
                QuicklyPassQaqcToolTip = ProcessingDoneToolTip;
            }
            else
            {
                // Cleared so the next UpdateMaskErrors tries again. HasMaskErrors and
                // CanQuicklyPassQaqc keep their earlier values.
                _processingDone = false;
                QuicklyPassQaqcToolTip = ProcessingErrorToolTip;
            }
            Processing = false;
        }
    }
}
