/*
 * Assigns legend colours to named series and hands out colours for series that have none yet. New
 * colours come from a queue. ResetAvailableColours fills it either from a fixed visually distinct
 * range or from ColourRanges.ColoursFromRange over the rainbow spectrum with _availableColours.
 * When the queue is empty, GetNextAvailableColour refills it with rainbow colours not yet shown in
 * LegendCollection. UseColourFor records a series in LegendInUse and LegendCollection, or only
 * reserves it. Reset clears all of these and refills the queue, and it runs when the defined
 * legends change or the unique-colour mode flips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.General.Colour;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class MineralLegendHolder
    {
        public IReadOnlyCollection<IMineralColour> DefinedLegends { get; private set; }

        private bool _useUniqueColours;

        public bool UseUniqueColours
        {
            get
            {
                return _useUniqueColours;
            }
            // Private, so the mode changes only through SetUseUniqueColours; a real change calls
            // Reset, which also drops every legend in use, not just the queue.
            private set
            {
                if (_useUniqueColours == value)
                    return;
                _useUniqueColours = value;
                Reset();
            }
        }

        private bool _hasSetAvailableColours;

        /// <summary>
        /// The count is stored on every call, but the queue is refilled only on the first call. For
        /// example, 64 then 128 leaves a 64-based queue, and 128 is used only at the next Reset or
        /// empty-queue refill.
        /// </summary>
        public void SetNumberOfAvailableColours(int availabelColours)
        {
            _availableColours = availabelColours;

            if (!_hasSetAvailableColours)
            {
                ResetAvailableColours();
                _hasSetAvailableColours = true;
            }   
        }
        /// <summary>
        /// The count is set before the mode so that, if the mode flip triggers Reset, the refill
        /// already uses the recommended count.
        /// </summary>
        public void SetUseUniqueColours(bool useUniqueColours, int recommendedAvailableColours)
        {
            SetNumberOfAvailableColours(recommendedAvailableColours);
            UseUniqueColours = useUniqueColours;
        }

        public Dictionary<string, IMineralColour> LegendInUse { get; private set; } = new Dictionary<string, IMineralColour>();
        public ObservableCollection<LegendDisplayModel> LegendCollection { get; } = new ObservableCollection<LegendDisplayModel>();

        public Dictionary<string, IMineralColour> ReservedLegends { get; private set; } = new Dictionary<string, IMineralColour>();

        private Queue<SimpleColour> _colourQueue = new Queue<SimpleColour>();
        /// <summary>
        /// Default used when SetNumberOfAvailableColours is never called; the constructor does not
        /// fill the queue, so the first GetNextAvailableColour builds it through GetNotUsedColours.
        /// </summary>
        public int _availableColours = 256;
        public MineralLegendHolder()
        {
            // Starts as an empty list, so the Count and Any checks below never see null.
            DefinedLegends = Enumerable.Empty<IMineralColour>().ToList();
        }

        public void ChangeDefinedLegends(IEnumerable<IMineralColour> definedLegends)
        {
            // The only no-op case is empty replacing empty; any other call, even with an identical
            // list, runs Reset and clears all colours in use.
            if (definedLegends.ToList().Count == 0 && DefinedLegends.Count == 0)
                return;

            Reset();

            DefinedLegends = definedLegends.ToList();
        }

        public void AddToDefinedLegends(IEnumerable<IMineralColour> mineralColours)
        {
            // A new entry is kept only if its short code matches no defined legend, ignoring case,
            // so "QZ" is dropped when "qz" exists; two new entries with the same code are both
            // kept.
            var missingColours = mineralColours.Where(x => !DefinedLegends.Any(dl => dl.ShortCode.Equals(x.ShortCode, StringComparison.OrdinalIgnoreCase))).ToList();
            if (missingColours.Count == 0)
                return;

            // New entries come first, followed by the existing ones, and Reset runs only when at
            // least one entry was added.
            missingColours.AddRange(DefinedLegends);
            Reset();

            DefinedLegends = missingColours;
        }

        /// <summary>
        /// Read-only wrapper that forwards every colour and title member to the wrapped mineral
        /// colour and adds a display title.
        /// </summary>
        public class LegendDisplayModel : IMineralColour, IHaveColour
        {
            private IMineralColour _innerColour;

            public LegendDisplayModel(IMineralColour mineralColour)
            {
                _innerColour = mineralColour;
            }

            public string ShortCode
            {
                get
                {
                    return _innerColour.ShortCode;
                }
            }

            public string Title
            {
                get
                {
                    return _innerColour.Title;
                }
            }

            public int R
            {
                get
                {
                    return _innerColour.R;
                }
            }

            public int G
            {
                get
                {
                    return _innerColour.G;
                }
            }

            public int B
            {
                get
                {
                    return _innerColour.B;
                }
            }

            public string NiceTitle
            {
                get
                {
                    // Title "Quartz" with ShortCode "Qz" gives "Quartz (Qz)"; a null title gives
                    // the code, a null code or an equal code gives the title, and both null give
                    // null.
                    if (_innerColour.Title == null) return _innerColour.ShortCode;
                    if (_innerColour.ShortCode == null) return _innerColour.Title;
                    if (_innerColour.Title == _innerColour.ShortCode) return _innerColour.Title;
                    return _innerColour.Title + " (" + _innerColour.ShortCode + ")";
                }
            }
        }

        /// <summary>
        /// Reserving uses Dictionary.Add, so reserving the same series twice throws
        /// ArgumentException. A real use adds the series once, ignores a repeat with an equal
        /// colour, throws on a conflicting colour, and then releases any reservation.
        /// </summary>
        public void UseColourFor(string seriesName, IMineralColour mineralColour, bool reserveOnly)
        {
            if (reserveOnly)
            {
                ReservedLegends.Add(seriesName, mineralColour);
                return;
            }

            if (!LegendInUse.ContainsKey(seriesName))
            {
                LegendInUse.Add(seriesName, mineralColour);
                LegendCollection.Add(new LegendDisplayModel(mineralColour));
            }
            else if (!AreMineralsEqual(LegendInUse[seriesName], mineralColour))
            {
                throw new Exception("Legend Mineral Colour already in use");
            }

            if (ReservedLegends.ContainsKey(seriesName))
            {
                ReservedLegends.Remove(seriesName);
            }
        }


        /// <summary>
        /// Compares field by field, so two separate instances with the same RGB, title and code
        /// count as equal; the strings are compared case-sensitively.
        /// </summary>
        private bool AreMineralsEqual(IMineralColour mineralColour, IMineralColour otherMineralColour)
        {
            return (mineralColour.R == otherMineralColour.R
                 && mineralColour.G == otherMineralColour.G
                 && mineralColour.B == otherMineralColour.B
                && mineralColour.Title == otherMineralColour.Title
                && mineralColour.ShortCode == otherMineralColour.ShortCode);
        }

        public IHaveColour GetNextAvailableColour()
        {
            // Colours already queued are handed out without checking LegendCollection; only a
            // refill filters out colours already shown.
            if (_colourQueue.Any())
            {
                return _colourQueue.Dequeue();
            }

            _colourQueue = new Queue<SimpleColour>(GetNotUsedColours(ColourRanges.RainbowColourSpectrum, _availableColours));
            return _colourQueue.Dequeue();
        }

        private IEnumerable<SimpleColour> GetNotUsedColours(IEnumerable<SimpleColour> colourSpectrum, int currentCount)
        {
            var availableColours = new List<SimpleColour>();
            // Each candidate from the current count is kept only if no legend already shown
            // matches it.
            foreach (var possibleColour in ColourRanges.ColoursFromRange(currentCount,colourSpectrum.ToList()))
            {
                if(!LegendCollection.Any(x=>x.IsEqualTo(possibleColour)))
                {
                    availableColours.Add(possibleColour);
                }
            }

            if (availableColours.Any())
            {
                return availableColours;
            }
            
            // If every candidate is taken, the count doubles and the search repeats: with 256 all
            // in use, the next pass asks for 512.
            return GetNotUsedColours(colourSpectrum, currentCount * 2);
        }

        public void Reset()
        {
            ReservedLegends.Clear();
            LegendInUse.Clear();
            LegendCollection.Clear();
            ResetAvailableColours();
        }

        private void ResetAvailableColours()
        {
            List<SimpleColour> availableColours;
            // Unique mode ignores _availableColours and always queues the fixed visually distinct
            // range.
            if(_useUniqueColours)
            {
                availableColours = ColourRanges.VisuallyDifferentRange;
                _colourQueue = new Queue<SimpleColour>(availableColours);
                return;
            }
            IEnumerable<SimpleColour> availableColors = ColourRanges.ColoursFromRange(_availableColours, ColourRanges.RainbowColourSpectrum);
            _colourQueue = new Queue<SimpleColour>(availableColors);
        }
    }
}
