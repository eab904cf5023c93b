/*
 * Raw image bytes together with their width and height.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public interface ISpectralDisplayImage
    {
        byte[] Data { get;  }
        int Width { get;  }
        int Height { get; }
    }
}
