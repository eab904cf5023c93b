/*
 * Two messages that each carry a single flag and their type tag: one says whether display depth is
 * limited to image data, the other whether depth points are shown.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    /// <summary>
    /// Implements no project or borehole interface, so it is not tied to any borehole.
    /// </summary>
    public class LimitToImageDisplayDepthMessage :
        Message
    {
        public const string Type = "LimitToImageDisplayDepthMessage";
        
        public LimitToImageDisplayDepthMessage(bool limitToImageData) : base(Type)
        {
            LimitToImageData = limitToImageData;
        }

        public bool LimitToImageData { get; }
    }

    public class DisplayDepthPoints :
      Message
    {
        public const string Type = "DisplayDepthPoints";

        public DisplayDepthPoints(bool displayPoints) : base(Type)
        {
            DisplayPoints = displayPoints;
        }

        public bool DisplayPoints { get; }
    }
}
