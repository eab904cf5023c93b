using System;
using System.IO;
using Mitatix.App.Common;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>
    /// The program's registrations (MitatixMvxApp.Initialize), made once for the process, with the
    /// file store the start supplies in a temporary folder. Tests then register their own
    /// micro-services over these (FinderService.Register).
    /// </summary>
    internal static class Program
    {
        private static readonly Lazy<bool> Joined = new Lazy<bool>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "mitatix-tests-projectfinder");
            Directory.CreateDirectory(folder);
            Mvx.LazyConstructAndRegisterSingleton<IMvxFileStore>(() => new MvxFileStore(folder));
            AutoMapper.Mapper.Reset();
            new MitatixMvxApp().Initialize();
            return true;
        });

        public static void Join() => _ = Joined.Value;
    }
}
