/*
 * Defines a store message that reports whether the annotation feature is on or off, sent under a
 * fixed type string.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    class AnnotationFeatureStatusChange : Message
    {
        public const string Type = "AnnotationFeatureStatusChange";

        public AnnotationFeatureStatusChange(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
