/*
 * Message that carries the borehole ID and the ClassNumber for the event keyed MouseUpClassNumber.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class MouseUpClassNumber : Message, IBoreholeSpecific
    {
        public MouseUpClassNumber(string boreholeId, ClassNumber classNumber) : base(Type)
        {
            BoreholeId = boreholeId;
            ClassNumber = classNumber;
        }

        public string BoreholeId { get; }
        public ClassNumber ClassNumber { get; }

        /// <summary>
        /// This key is separate from MouseCtrlUpClassNumber's, so the two events are told apart by
        /// their type string.
        /// </summary>
        public const string Type = "MouseUpClassNumber";
    }
}
