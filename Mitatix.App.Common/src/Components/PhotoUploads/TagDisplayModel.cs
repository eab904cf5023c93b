/*
 * Holds bindable placement data for a start tag and an end tag, driven by the selected file type
 * and core start position. Refresh chooses one of two static layout tables by whether the file
 * type's display text begins with "Cropped", looks up the row for the start corner, and copies its
 * alignments, margins and rotation into properties. Every setter raises a change notification only
 * when the value really changes, so a Refresh that picks the same layout notifies nothing. Passing
 * a null file type or null start position hides the tags and leaves the other properties as they
 * were.
 */
using System;
using System.Collections.Generic;

using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.PhotoUploads
{
    public class TagDisplayModel : MvxNotifyPropertyChanged
    {
        private bool _isVisible;
        private double _tagWidth;
        private string _startTagMargin;
        private string _endTagMargin;
        private string _startTagHorizontalAlignment;
        private string _startTagVerticalAlignment;
        private string _endTagHorizontalAlignment;
        private string _endTagVerticalAlignment;
        private double _tagRotation;

        /// <summary>
        /// Layouts for cropped file types, keyed by the corner where the core starts. The end tag
        /// always sits in the diagonally opposite corner. Top starts rotate by 90 and bottom starts
        /// by -90. All four entries share the same margins.
        /// </summary>
        private static readonly Dictionary<CoreStartPositionEnum, QuadrantLayout> _croppedLayouts = new Dictionary<CoreStartPositionEnum, QuadrantLayout>
        {
            {
                CoreStartPositionEnum.TopLeft, new QuadrantLayout
                {
                    StartH = "Left",
                    StartV = "Top",
                    EndH = "Right",
                    EndV = "Bottom",
                    StartMargin = "30,120",
                    EndMargin = "30,120",
                    Rotation = 90
                }
            },
            {
                CoreStartPositionEnum.TopRight, new QuadrantLayout
                {
                    StartH = "Right",
                    StartV = "Top",
                    EndH = "Left",
                    EndV = "Bottom",
                    StartMargin = "30,120",
                    EndMargin = "30,120",
                    Rotation = 90
                }
            },
            {
                CoreStartPositionEnum.BottomLeft, new QuadrantLayout
                {
                    StartH = "Left",
                    StartV = "Bottom",
                    EndH = "Right",
                    EndV = "Top",
                    StartMargin = "30,120",
                    EndMargin = "30,120",
                    Rotation = -90
                }
            },
            {
                CoreStartPositionEnum.BottomRight, new QuadrantLayout
                {
                    StartH = "Right",
                    StartV = "Bottom",
                    EndH = "Left",
                    EndV = "Top",
                    StartMargin = "30,120",
                    EndMargin = "30,120",
                    Rotation = -90
                }
            }
        };

        /// <summary>
        /// Same alignments and rotations as the cropped table; only the margins differ, here "140,
        /// 180" for every corner.
        /// </summary>
        private static readonly Dictionary<CoreStartPositionEnum, QuadrantLayout> _uncroppedLayouts = new Dictionary<CoreStartPositionEnum, QuadrantLayout>
        {
            {
                CoreStartPositionEnum.TopLeft, new QuadrantLayout
                {
                    StartH = "Left",
                    StartV = "Top",
                    EndH = "Right",
                    EndV = "Bottom",
                    StartMargin = "140, 180",
                    EndMargin = "140, 180",
                    Rotation = 90
                }
            },
            {
                CoreStartPositionEnum.TopRight, new QuadrantLayout
                {
                    StartH = "Right",
                    StartV = "Top",
                    EndH = "Left",
                    EndV = "Bottom",
                    StartMargin = "140, 180",
                    EndMargin = "140, 180",
                    Rotation = 90
                }
            },
            {
                CoreStartPositionEnum.BottomLeft, new QuadrantLayout
                {
                    StartH = "Left",
                    StartV = "Bottom",
                    EndH = "Right",
                    EndV = "Top",
                    StartMargin = "140, 180",
                    EndMargin = "140, 180",
                    Rotation = -90
                }
            },
            {
                CoreStartPositionEnum.BottomRight, new QuadrantLayout
                {
                    StartH = "Right",
                    StartV = "Bottom",
                    EndH = "Left",
                    EndV = "Top",
                    StartMargin = "140, 180",
                    EndMargin = "140, 180",
                    Rotation = -90
                }
            }
        };

        /// <summary>
        /// A struct, so each dictionary lookup returns a copy. Refresh only reads its fields and
        /// never changes the table entries.
        /// </summary>
        private struct QuadrantLayout
        {
            public string StartH;
            public string StartV;
            public string EndH;
            public string EndV;
            public string StartMargin;
            public string EndMargin;
            public double Rotation;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // This guard, repeated in every setter, keeps redundant assignments from Refresh
                // from firing bindings.
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public double TagWidth
        {
            get => _tagWidth;
            set
            {
                // An exact double comparison is enough here because the values only ever come from
                // fixed constants.
                if (_tagWidth == value) return;
                _tagWidth = value;
                RaisePropertyChanged(() => TagWidth);
            }
        }

        public string StartTagMargin
        {
            get => _startTagMargin;
            set
            {
                // The static String.Equals is an ordinal comparison that treats two nulls as
                // equal, so it also works before the first Refresh.
                if (String.Equals(_startTagMargin, value)) return;
                _startTagMargin = value;
                RaisePropertyChanged(() => StartTagMargin);
            }
        }

        public string EndTagMargin
        {
            get => _endTagMargin;
            set
            {
                if (String.Equals(_endTagMargin, value)) return;
                _endTagMargin = value;
                RaisePropertyChanged(() => EndTagMargin);
            }
        }

        public string StartTagHorizontalAlignment
        {
            get => _startTagHorizontalAlignment;
            set
            {
                if (String.Equals(_startTagHorizontalAlignment, value)) return;
                _startTagHorizontalAlignment = value;
                RaisePropertyChanged(() => StartTagHorizontalAlignment);
            }
        }

        public string StartTagVerticalAlignment
        {
            get => _startTagVerticalAlignment;
            set
            {
                if (String.Equals(_startTagVerticalAlignment, value)) return;
                _startTagVerticalAlignment = value;
                RaisePropertyChanged(() => StartTagVerticalAlignment);
            }
        }

        public string EndTagHorizontalAlignment
        {
            get => _endTagHorizontalAlignment;
            set
            {
                if (String.Equals(_endTagHorizontalAlignment, value)) return;
                _endTagHorizontalAlignment = value;
                RaisePropertyChanged(() => EndTagHorizontalAlignment);
            }
        }

        public string EndTagVerticalAlignment
        {
            get => _endTagVerticalAlignment;
            set
            {
                if (String.Equals(_endTagVerticalAlignment, value)) return;
                _endTagVerticalAlignment = value;
                RaisePropertyChanged(() => EndTagVerticalAlignment);
            }
        }

        public double TagRotation
        {
            get => _tagRotation;
            set
            {
                if (_tagRotation == value) return;
                _tagRotation = value;
                RaisePropertyChanged(() => TagRotation);
            }
        }

        /// <summary>
        /// Both inputs are needed to place the tags. With either one missing, only IsVisible
        /// changes.
        /// </summary>
        public void Refresh(SelectableFileType fileType, SelectableCoreStartPosition coreStartPosition)
        {
            if (fileType == null || coreStartPosition == null)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;

            // A null DisplayText counts as uncropped. The match is case-sensitive, so "Cropped
            // core" counts as cropped but "cropped core" does not. Cropped types get a 70-wide
            // tag; all others get 50.
            var cropped = fileType.DisplayText?.StartsWith("Cropped") ?? false;
            TagWidth = cropped ? 70 : 50;

            var currentLayout = cropped ? _croppedLayouts : _uncroppedLayouts;
            // Every enum value used as a key has an entry in both tables. A Position outside those
            // four corners would make the indexer throw KeyNotFoundException.
            var layout = currentLayout[coreStartPosition.Position];

            // For example, a cropped BottomLeft start gives a start tag at Left/Bottom and an end
            // tag at Right/Top, margins "30,120" and rotation -90.
            StartTagHorizontalAlignment = layout.StartH;
            StartTagVerticalAlignment = layout.StartV;

            EndTagHorizontalAlignment = layout.EndH;
            EndTagVerticalAlignment = layout.EndV;

            StartTagMargin = layout.StartMargin;
            EndTagMargin = layout.EndMargin;
            TagRotation = layout.Rotation;
        }
    }
}
