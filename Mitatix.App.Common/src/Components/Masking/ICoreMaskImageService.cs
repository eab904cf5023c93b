/*
 * Counts issues for a displayed image, and may return null instead of a number.
 */
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.Masking
{
    public interface ICoreMaskImageService
    {
        int? IssueCount(ImageDisplayModel image);
    }
}
