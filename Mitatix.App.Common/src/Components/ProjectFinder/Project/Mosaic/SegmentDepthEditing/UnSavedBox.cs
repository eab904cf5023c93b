/*
 * Row model for one box with unsaved changes. The given segments are copied once into
 * UnsavedSegments at construction, while Id and Name are read from the wrapped BoxState on each
 * access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class UnsavedBox : MvxViewModel
    {
        private readonly BoxState _box;

        public ObservableCollection<UnsavedSegment> UnsavedSegments { get; } = new ObservableCollection<UnsavedSegment>();

        public UnsavedBox(BoxState box, IEnumerable<UnsavedSegment> unsavedSegments)
        {
            _box = box;

            foreach(var unsavedSegment in unsavedSegments)
                UnsavedSegments.Add(unsavedSegment);
        }

        public string Id => _box._id;
        public string Name => _box.Name;
    }
}
