using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components
{
    /// <summary>
    /// Holds the state of the boxes for each page
    /// </summary>
    public class BoxDisplayState
    {
        /// <summary>
        /// Setters are internal so only this assembly's reducers change the display state, while
        /// BoxDataChangedDate, IsBusy, HasImages and Layers stay publicly writable.
        /// </summary>
        public string XmlNote { get; internal set; }

        public ImageDimensions Dimensions { get; internal set; }

        public int Rotation { get; internal set; }

        // <summary>
        // The BoxData changed date. Is not changed when the segments are updated.
        // </summary>
        public DateTime BoxDataChangedDate { get; set; }

        /// <summary>
        /// The date that this flat object was updated
        /// </summary>
        public DateTime ChangedDate { get; internal set; }

        public bool IsLoading { get; internal set; }

        public List<ISegment> SegmentsState { get; internal set; }

        public string ImageDownloadErrorMessage { get; internal set; }

        public bool IsBusy { get; set; }

        public bool HasImages { get; set; }

        /// <summary>
        /// Layers has its own LayersChangedDate, so a layer change can be detected apart from
        /// ChangedDate and BoxDataChangedDate.
        /// </summary>
        public IEnumerable<CachedBoxLayer> Layers { get; set; }

        public DateTime LayersChangedDate { get; internal set; }
    }
}
