using Mitatix.App.Common.Services.Image;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;

namespace Mitatix.App.Common.MvxMessages
{
    /// <summary>
    /// Gathers layer and colour pairs for one cursor point, kept in the order added.
    /// </summary>
    public class FocusPointInfo
    {
        private readonly List<PointColourInfo> _dataSet = new List<PointColourInfo>();
        /// <summary>
        /// Exposes the live list, so later Add calls show up to anyone already holding it.
        /// </summary>
        public IEnumerable<PointColourInfo> DataPoints => _dataSet;

        public void Add(ConfiguredLayer layer, IHaveColour colour)
        {
            // Duplicates are not checked; adding the same layer twice gives two entries.
            _dataSet.Add(new PointColourInfo()
            {
                Layer = layer,
                Colour = colour
            });
        }
    }

    public class PointColourInfo
    {
        // We do not want to include all the data in the layer, because if we did, it'd recalculate often and cause us to drop way too much data..
        public ConfiguredLayer Layer { get; set; }
        /// <summary>
        /// The colour shown for Layer at this point.
        /// </summary>
        public IHaveColour Colour { get; set; }
    }
}
