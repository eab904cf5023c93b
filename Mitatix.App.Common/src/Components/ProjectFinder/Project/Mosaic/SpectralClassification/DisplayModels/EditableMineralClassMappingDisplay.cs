/*
 * Adds list-row state to the editable mapping: expand and select flags, an overall HasData derived
 * from its class numbers, and a tooltip listing those numbers grouped by data state. HasData and
 * the tooltip are computed on each read rather than stored. When a ClassNumber's HasData changes,
 * the owner must call RaiseHasDataChanged so bindings refresh and HasDataChanged subscribers hear
 * of it.
 */
using System;
using System.Linq;
using IXTADOR.Shared.Services.General;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public class EditableMineralClassMappingDisplay : EditableMineralClassMapping, ISelectableListItem
    {
        private bool _canExpand;
        private bool _isExpanded;
        private bool _isSelected;

        public bool CanExpand
        {
            get
            {
                return _canExpand;
            }
            set
            {
                if (_canExpand == value) return;
                _canExpand = value;
                // The tooltip returns null unless CanExpand is true, so it is re-raised whenever
                // the flag changes.
                RaisePropertyChanged(() => ClassNumbersToolTip);
                RaisePropertyChanged(() => CanExpand);
            }
        }
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Raised only from RaiseHasDataChanged, with the freshly computed HasData as its argument.
        /// </summary>
        public event EventHandler<bool?> HasDataChanged;
        public bool? HasData
        {
            get
            {
                // An empty list or any class with data gives true; otherwise any false gives
                // false, and the only case left, all null, gives null. Example: {null, false}
                // yields false and {false, true} yields true.
                if (ClassNumbers.Count == 0 || ClassNumbers.Any(x => x.HasData == true))
                {
                    return true;
                }

                if (ClassNumbers.Any(x => x.HasData == false))
                {
                    return false;
                }

                return null;
            }
        }

        public void RaiseHasDataChanged()
        {
            RaisePropertyChanged(() => HasData);
            RaisePropertyChanged(() => ClassNumbersToolTip);
            HasDataChanged?.Invoke(this, HasData);
        }

        public string ClassNumbersToolTip
        {
            get
            {
                var s = new System.Text.StringBuilder();

                // Rows that cannot expand get no tooltip.
                if (!CanExpand) return null;

                // When some class lacks confirmed data, the numbers are split into up to three
                // labelled groups; otherwise a plain comma list is built. Example: 1 true, 2
                // false, 4 null gives "Available: 1", a blank line, "Zero reflectance values: 2",
                // then a line break and "Unable to load: 4".
                if (ClassNumbers.Any(x => x.HasData != true))
                {
                    var dataClasses = ClassNumbers.Where(x => x.HasData == true).ToList();
                    if (dataClasses.Count > 0)
                    {
                        s.Append("Available: ");
                        for (var i = 0; i < dataClasses.Count; i++)
                        {
                            var dataClassNumber = dataClasses[i];
                            s.Append(dataClassNumber.Number);
                            if (i + 1 < dataClasses.Count) s.Append(", ");
                        }

                        s.AppendLine();
                    }

                    var zeroClasses = ClassNumbers.Where(x => x.HasData == false).ToList();
                    if (zeroClasses.Count > 0)
                    {
                        if (s.Length > 0) s.AppendLine();
                        s.Append("Zero reflectance values: ");
                        for (var i = 0; i < zeroClasses.Count; i++)
                        {
                            var zeroClassNumber = zeroClasses[i];
                            s.Append(zeroClassNumber.Number);
                            if (i + 1 < zeroClasses.Count) s.Append(", ");
                        }
                    }
                    var noDataClasses = ClassNumbers.Where(x => x.HasData == null).ToList();
                    if (noDataClasses.Count > 0)
                    {
                        if (s.Length > 0) s.AppendLine();
                        s.Append("Unable to load: ");
                        for (var i = 0; i < noDataClasses.Count; i++)
                        {
                            var noDataClass = noDataClasses[i];
                            s.Append(noDataClass.Number);
                            if (i + 1 < noDataClasses.Count) s.Append(", ");
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < ClassNumbers.Count; i++)
                    {
                        var classNumber = ClassNumbers[i];
                        s.Append(classNumber.Number);
                        if (i + 1 < ClassNumbers.Count) s.Append(", ");
                    }
                }

                var result = s.ToString();

                // An expandable row with no class numbers builds an empty string, which becomes
                // null so that no empty tooltip shows.
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
                return s.ToString();
            }
        }
    }
}
