/*
 * Names the image variants a box can be shown at, from thumbnail to high, plus thermal.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public enum ImageQuality
    {
        Thumb,
        Normal,
        High,
        Thermal
    }
}
