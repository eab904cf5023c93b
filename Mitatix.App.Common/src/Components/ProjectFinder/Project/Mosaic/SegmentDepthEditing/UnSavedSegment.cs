/*
 * Row model for one changed segment in the unsaved-changes list. It is built in one of three ways:
 * from a deleted server segment, from an editable segment alone, or from an editable segment plus
 * the properties that changed. UpdateType turns the segment's edit state into the label shown for
 * the row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services.General.Extensions;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class UnsavedSegment : MvxViewModel
    {
        public const string Deleted = "Deleted";
        public const string New = "New";

        public IEditableSegment Segment { get; }
        public ObservableCollection<UnsavedProperty> UnsavedProperties { get; } = new ObservableCollection<UnsavedProperty>();
         
        public UnsavedSegment(BoxState box, SegmentState deletedSegment)
        {
            //Convert the server segment to an editable segment so that we can test if its edited, etc...
            var editableSegment = deletedSegment.Convert<EditableSegment, ISegment>();
            // Marked deleted with order -1 and given the box's name and rotation, so it can be
            // listed alongside the editable segments of the same box.
            editableSegment.Edited = EditState.Deleted;
            editableSegment.Order = -1;
            editableSegment.BoxName = box.Name;
            editableSegment.BoxRotation = box.Rotation;
            Segment = editableSegment;
        }

        public UnsavedSegment(IEditableSegment segment)
        {
            Segment = segment;
        }

        public UnsavedSegment(IEditableSegment segment, List<Tuple<string, object, Type>> unsavedProperties)
        {
            Segment = segment;
            foreach (var unsavedProperty in unsavedProperties)
            {
                // Only the first two items of each tuple are kept. The value becomes its ToString
                // text, and a null value stays null.
                UnsavedProperties.Add(new UnsavedProperty() {Name = unsavedProperty.Item1, Value = unsavedProperty.Item2?.ToString()});
            }
        }

        public string Name => Segment.Name;

        public string UpdateType
        {
            get
            {
                // Any other edit state yields null, and only Deleted and New have public
                // constants.
                switch (Segment.Edited)
                {
                    case EditState.Deleted: return Deleted;
                    case EditState.New: return New;
                    case EditState.Unedited: return "Unedited";
                    default: return null;
                }
            }
        }
    }
}
