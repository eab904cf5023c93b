/*
 * Path segment names for the web app. Each value is a string spelled exactly like its constant
 * name, with the same case.
 */
namespace Mitatix.App.Common.Services.WebApp
{
    public static class WebAppPath
    {
        public const string Mask = "Mask";
        public const string Core = "Core";
        public const string Box = "Box";
        public const string Edit = "Edit";
        public const string FileBroker = "FileBroker";
        public const string Api = "Api";
    }
}
