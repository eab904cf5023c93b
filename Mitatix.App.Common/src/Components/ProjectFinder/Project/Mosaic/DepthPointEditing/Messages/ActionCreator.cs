/*
 * Builds depth-point store messages. Each method resolves its service from the MvvmCross container
 * at call time and hands it to the message it creates, so callers pass only ids and values. The
 * matching service registration must exist before any of these methods is called.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public static class ActionCreator
    {
        public static DeleteDepthPoint DeleteDepthPoint(string projectId, string boxId, string depthPointId)
        {
            var boxMetaDataReadModel = Mvx.Resolve<IBoxMetaDataReadModel>();
            return new DeleteDepthPoint(projectId, boxId, depthPointId, boxMetaDataReadModel);
        }

        /// <summary>
        /// The depth value is already a double here. Sensors defaults to null when no spatial-group
        /// filter applies.
        /// </summary>
        public static SaveDepthPoint AddDepthPoint(string depthPointId, string projectId, string boreholeId, string boxId, double x, double y,
                                                    double depthPointValue, IReadOnlyList<Sensor> sensors = null)
        {
            var boxMetaDataReadModel = Mvx.Resolve<IBoxMetaDataReadModel>();
            return new SaveDepthPoint(depthPointId, projectId, boreholeId, boxId, x, y, depthPointValue, boxMetaDataReadModel, sensors);
        }

        public static Message FetchBoxDepthPoints(string boxId)
        {
            var boxMetaDataModel = Mvx.Resolve<IBoxMetaDataReadModel>();
            return new FetchBoxDepthPoints(boxId, boxMetaDataModel);
        }

        public static CompleteDepthEditingState CompleteBoreholeDepthPoints(string projectId, string boreholeId)
        {
            var qaqcReadWriteService = Mvx.Resolve<IBoreholeQAQCStateReadWriteModel>();
            return new CompleteDepthEditingState(projectId, boreholeId, qaqcReadWriteService);
        }
    }
}
