namespace Mitatix.App.Common.Services
{
    /// <summary>
    /// Marks a job that uploads, so DynamicJobManager counts it apart from downloads.
    /// </summary>
    public interface IUploadJob
    {
    }
}
