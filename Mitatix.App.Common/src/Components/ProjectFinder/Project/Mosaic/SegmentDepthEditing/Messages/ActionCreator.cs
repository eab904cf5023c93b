/*
 * Builds the Redux messages for segment depth editing. Each method resolves the segment read or
 * write service, the lock service, or the box metadata write service from the MvvmCross container
 * when it is called. That service is passed into the new message, so callers only supply ids.
 * Every method returns messages that still have to be dispatched, and SaveSegments is the only one
 * that returns several.
 */
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    public static class ActionCreator
    {

        public static Message FetchBoxSegments(string projectId, string boreholeId, string boxId) {
            var segmentService = Mvx.Resolve<ISegmentReadModel>();
            return new FetchBoxSegments(projectId, boreholeId, boxId, segmentService);
        }

        /// <summary>
        /// Produces one SaveSegments message per unsaved box, carrying only the Segment of each
        /// unsaved entry. An empty box sequence yields an empty list. The list is built eagerly, so
        /// a lazy input is enumerated once, here. All the messages share the one resolved write
        /// service.
        /// </summary>
        public static IEnumerable<Message> SaveSegments(string projectId, string boreholeId, IEnumerable<UnsavedBox> unsavedBoxes) {
            var segmentService = Mvx.Resolve<ISegmentWriteModel>();
            var saveActions = new List<SaveSegments>();
            foreach (UnsavedBox box in unsavedBoxes) {
                var segments = new List<IEditableSegment>();
                foreach (var segment in box.UnsavedSegments) {
                    segments.Add(segment.Segment);
                }
                var action = new SaveSegments(segmentService, projectId, boreholeId, box.Id, segments);
                saveActions.Add(action);
            }
            return saveActions;
        }

        public static Message CompleteBorehole(string projectId, string boreholeId) {
            var lockService = Mvx.Resolve<ILockRetriever>();
            return new CompleteBoreholeSegmentEditing(projectId, boreholeId, lockService);
        }

        public static Message UnlockBorehole(string projectId, string boreholeId, string unlockReason) {
            var lockService = Mvx.Resolve<ILockRetriever>();
            return new UnlockBoreholeForSegmentEditing(projectId, boreholeId, unlockReason, lockService);
        }

        /// <summary>
        /// force is passed through unchanged to the fetch message, and what it changes is decided
        /// there.
        /// </summary>
        public static Message FetchBoreholeLock(string projectId, string boreholeId, bool force = false) {
            var lockService = Mvx.Resolve<ILockRetriever>();
            return new FetchSegmentEditingBoreholeLock(projectId, boreholeId, lockService, force);
        }

        /// <summary>
        /// Resetting segments goes through the segment write service, while ResetBoxDimensions
        /// below uses the box metadata write service instead.
        /// </summary>
        public static Message ResetBoxSegmentsToOriginal(string projectId, string boreholeId, string boxId) {
            var segmentWriteModel = Mvx.Resolve<ISegmentWriteModel>();
            return new ResetBoxSegmentsToOriginal(projectId, boreholeId, boxId, segmentWriteModel);
        }

        public static Message ResetBoxDimensions(string projectId, string boreholeId, string boxId) {
            var boxMetaDataWriteModel = Mvx.Resolve<IBoxMetaDataWriteModel>();
            return new ResetBoxDimensions(projectId, boreholeId, boxId, boxMetaDataWriteModel);
        }
    }
}
