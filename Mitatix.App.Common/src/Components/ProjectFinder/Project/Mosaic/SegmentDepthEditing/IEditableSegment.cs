using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Services;
using IXTADOR.Shared.Services.General.Colour;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    /// <summary>
    /// A segment under depth editing, carrying edit state, render flag, colour and validation
    /// results.
    /// </summary>
    public interface IEditableSegment : ISegment
    {
        EditState Edited { get; set; }
        /// <summary>
        /// Set when the segment must be redrawn after a change.
        /// </summary>
        bool RequiresRender { get; set; }
        string Name { get; }
        int Order { get; set; }

        string BoxName { get; set; }

        IHaveColour Colour { get; set; }

        /// <summary>
        /// Dictionary keys make each error or warning kind appear at most once, with one message.
        /// </summary>
        Dictionary<SegmentError, string> Errors { get; }
        Dictionary<SegmentWarning, string> Warnings { get; }

        /// <summary>
        /// 0 is no rotation, 1 is counter clockwise 90 degrees, 2 is 180, and 3 is clock wise 360
        /// </summary>
        int BoxRotation { get; set; }

        /// <summary>
        /// In editing, the <see cref="ActualStartDepth"/> represents the depth in meters when no
        /// <see cref="DotToDotDepthConverter"/> is being used, otherwise it is unused.
        /// </summary>
        double ActualStartDepth { get; set; }

        /// <summary>
        /// In editing, the <see cref="ActualEndDepth"/> represents the depth in meters when no
        /// <see cref="DotToDotDepthConverter"/> is being used, otherwise it is unused.
        /// </summary>
        double ActualEndDepth { get; set; }
    }
}
