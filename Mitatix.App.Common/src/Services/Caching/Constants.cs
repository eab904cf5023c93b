/*
 * Cache folder paths, all built on RootFolder. CacheFolder has no trailing slash, unlike the
 * others, so callers that join a name onto it must add the separator themselves.
 */
namespace Mitatix.App.Common.Services.Caching
{
    public static class Constants
    {
        public const string RootFolder = "Mitatix/";
        public const string GlobalPath = RootFolder + "Global/";
        public const string TempFolder = RootFolder + "Temp/";
        public const string CacheFolder = RootFolder + "Cache";
        public const string AutoSaveFolder = RootFolder + "AutoSave/";
    }
}
