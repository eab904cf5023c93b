/*
 * Adds QAQC status icons and a quick-pass toggle to a box layer. SetQaqcStatusIcons reads the
 * sensor's QAQC metadata for the current editing mode, and the active box display filter's name
 * decides which icons may appear. The Show properties require both a true status and permission
 * from the filter. QuicklyPassQaqc sends an override through the IBoxLayerActions container when
 * the user changes it. UpdateQaqcQuickPass syncs it back from the override state without sending
 * anything.
 */
using System.Linq;
using System.Linq.Expressions;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public class BoxLayerWithQaqcAndDimensions : BoxLayerWithDimentions
    {
        public BoxLayerWithQaqcAndDimensions(IBoxLayerActions boxLayerActionContainer)
        {
            _boxLayerActionContainer = boxLayerActionContainer;
        }


        /// <summary>
        /// Performs store actions for this layer and identifies its tray. Subclasses share it.
        /// </summary>
        protected IBoxLayerActions _boxLayerActionContainer;

        /// <summary>
        /// Null means no status is known, and the Show properties treat that as false.
        /// </summary>
        bool? _passedQAQC;
        bool _canShowPassedQAQC;
        bool _canShowQuicklyPassQaqcButton;
        bool _canShowRejected;
        bool? _isRejected;
        string _rejectReason;
        bool _canShowEdited;
        bool? _isEdited;
        bool _quicklyPassQaqc;

        public void SetQaqcStatusIcons(SensorQAQCMetaData metaData, NavigationState.EditingState editingState, BoxDisplayFilter selectedBoxDisplayFilter)
        {
            // With no metadata, only the status values are cleared. The permission flags keep
            // their earlier values, but every Show property is still false because its status is
            // null.
            if (metaData == null)
            {
                _passedQAQC = null;
                _isRejected = null;
                _isEdited = null;
            }
            else
            {
                // _canShowEdited is not reset here, so it keeps whatever an earlier call set.
                _canShowPassedQAQC = false;
                _canShowQuicklyPassQaqcButton = false;
                _canShowRejected = false;
                _passedQAQC = null;
                _isRejected = null;
                _isEdited = null;

                // Only these two modes fill in status. Box mask editing never sets rejection, and
                // any other mode leaves every status null. _rejectReason changes only in core
                // mode, so otherwise it keeps its previous text.
                switch (editingState)
                {
                    case NavigationState.EditingState.BoxMaskEditing:
                        _passedQAQC = metaData.boxMaskQAQC;
                        _isEdited = metaData.boxQaqcer != null;
                        break;
                    case NavigationState.EditingState.CoreMaskEditing:
                        _passedQAQC = metaData.coreMaskQAQC;
                        _isRejected = metaData.coreMaskRejected;
                        _rejectReason = metaData.coreMaskRejectedReason;
                        _isEdited = metaData.coreMasker != null;
                        break;
                }
                // Filter names must match exactly. For example, "Ready for Edit" allows the
                // rejected and edited icons but not the passed one. An unknown name allows none of
                // the newly reset flags.
                if (selectedBoxDisplayFilter.Name == "Not passed QAQC")
                {
                    _canShowPassedQAQC = true;
                    _canShowQuicklyPassQaqcButton = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "Ready for Edit")
                {
                    _canShowRejected = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "Ready for QAQC")
                {
                    _canShowPassedQAQC = true;
                    _canShowQuicklyPassQaqcButton = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "All")
                {
                    _canShowPassedQAQC = true;
                    _canShowQuicklyPassQaqcButton = true;
                    _canShowRejected = true;
                    _canShowEdited = true;
                }
            }

            // Raised on both paths, so views re-read the computed properties after any call.
            RaisePropertyChanged(()=>ShowPassedQAQC);
            RaisePropertyChanged(()=>ShowRejected);
            RaisePropertyChanged(()=>ShowEdited);
            RaisePropertyChanged(()=>ShowQuicklyPassQaqcButton);
        }

        public bool ShowPassedQAQC => (_passedQAQC ?? false) && _canShowPassedQAQC;

        /// <summary>
        /// Negating a null bool? gives null, which becomes false. So the button shows only when
        /// QAQC is explicitly false: null hides it, false shows it if allowed, and true hides it.
        /// </summary>
        public bool ShowQuicklyPassQaqcButton => (!_passedQAQC ?? false) && _canShowQuicklyPassQaqcButton;

        public bool ShowRejected => (_isRejected ?? false) && _canShowRejected;
        public string RejectReason => _rejectReason;

        public bool ShowEdited => (_isEdited ?? false) && _canShowEdited;

        public bool QuicklyPassQaqc
        {
            get { return _quicklyPassQaqc; }
            set
            {
                if (_quicklyPassQaqc == value)
                    return;

                // The new value is stored before dispatching, and the notification is raised again
                // after the dispatch, so listeners see the value that holds once the action has
                // gone out.
                _quicklyPassQaqc = value;
                RaisePropertyChanged(() => QuicklyPassQaqc);
                CreateQaqcOverrideItem(value);
                RaisePropertyChanged(() => QuicklyPassQaqc);
            }
        }

        void CreateQaqcOverrideItem(bool qaqc)
        {
            _boxLayerActionContainer.CreateQaqcOverrideItem(qaqc);
        }

        /// <summary>
        /// Writes the field directly rather than using the setter, so syncing from state never
        /// dispatches another override.
        /// </summary>
        public void UpdateQaqcQuickPass(TrayMaskQaqcOverrideState state)
        {
            _quicklyPassQaqc = GetQuickPassQaqc(state, this);
            RaisePropertyChanged(() => QuicklyPassQaqc);

        }

        public bool GetQuickPassQaqc(TrayMaskQaqcOverrideState state, BoxLayerWithQaqcAndDimensions layer)
        {
            string boreholeId = _boxLayerActionContainer.BoreholeId;
            // Returns true when any override for this borehole matches this layer's tray according
            // to the container's EqualsTray.
            if (QualityAssurance.Selectors.GetOverrideValues(state, boreholeId).FirstOrDefault(x => _boxLayerActionContainer.EqualsTray(x)) != null)
                return true;
            return false;

        }

    }
}
