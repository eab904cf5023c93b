/*
 * Message announcing that a quality-control override for one box and sensor has been applied. It
 * carries the project, borehole and box ids, which lets it satisfy the project, borehole and box
 * specific interfaces.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using System;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class UpdateQualityAssuranceSuccess : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
    {
        public const string Type = nameof(UpdateQualityAssuranceSuccess);

        /// <summary>
        /// Stamped with local time when the message is created, not when it is handled.
        /// </summary>
        public DateTime Time { get; } = DateTime.Now;

        /// <summary>
        /// Passed through unchanged from UpdateQualityAssurance.
        /// </summary>
        public OverrideQaqcDataObject OverrideObject { get; }

        public string BoreholeId { get; }
        public string ProjectId { get; }
        public string BoxId { get; }

        public Sensor Sensor { get; }

        public UpdateQualityAssuranceSuccess(string projectId, string boreholeId, string boxId, Sensor sensorId, OverrideQaqcDataObject overrideObject) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Sensor = sensorId;
            OverrideObject = overrideObject;
        }
    }
}
