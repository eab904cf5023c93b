/*
 * Sets up the dependency container once per test process and then binds the app's read and write
 * models to one loopback service at a time. Join forces a lazily run setup that creates a
 * temporary folder, registers a file store over it, resets AutoMapper's static configuration and
 * runs the app's initialization. Register calls Join first, so the app's own registrations exist
 * before the ones bound to the service's client are laid over them.
 */
using System;
using System.IO;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.Workspace;
using Mitatix.App.Common;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>
    /// The program's registrations (MitatixMvxApp.Initialize), made once for the process, with the
    /// file store the start supplies in a temporary folder. Tests then register their own
    /// micro-services over these (Register).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone runs that factory at most once, even when tests
        /// call Join from several threads; if the factory throws, every later read rethrows the
        /// same exception.
        /// </summary>
        private static readonly Lazy<bool> Joined = new Lazy<bool>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "mitatix-tests-projectfinder");
            // CreateDirectory does nothing when the folder already exists, so every run reuses the
            // same folder.
            Directory.CreateDirectory(folder);
            // Registered before Initialize, so the file store is already in place whenever the
            // container is asked for IMvxFileStore.
            Mvx.LazyConstructAndRegisterSingleton<IMvxFileStore>(() => new MvxFileStore(folder));
            // Clears AutoMapper's static configuration, so the app's initialization starts from an
            // empty set of maps.
            AutoMapper.Mapper.Reset();
            new MitatixMvxApp().Initialize();
            return true;
        });

        /// <summary>
        /// Reading Value is what triggers the one-time setup; the discard only throws away the
        /// result.
        /// </summary>
        public static void Join() => _ = Joined.Value;

        /// <summary>Registers the read and write models that MitatixMvxApp's scans find, over the service.</summary>
        public static Loopback Register(this Loopback service)
        {
            Join();
            // The client is taken once, so every factory below closes over the same client and
            // every model talks to the same service.
            IMicroServiceRequestInterface client = service.Client();
            Mvx.LazyConstructAndRegisterSingleton(() => client);
            Mvx.LazyConstructAndRegisterSingleton<IProjectReadModel>(() => new MicroServiceProjectReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeReadModel>(() => new IXTADOR.Shared.Services.ClientResources.MicroserviceBoreholeReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeGroupReadModel>(() => new MicroserviceBoreholeGroupReadWriteModel(client));
            // Two types share the name MicroserviceBoreholeReadModel in different namespaces, so
            // both registrations spell out the full name.
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeProductReadModel>(() => new IXTADOR.Shared.Services.Files.MicroserviceBoreholeReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeMetadataService>(() => new Service(client));
            Mvx.LazyConstructAndRegisterSingleton<IWorkspaceReadModel>(() => new MicroserviceWorkspaceReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IWorkspaceWriteModel>(() => new MicroserviceWorkspaceWriteModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IFileTypeAliasReadModel>(() => new MicroservicesFileTypeAliasReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IImageProductHierarchyReadModel>(() => new MicroserviceImageProductHierarchyReadModel(client, null));
            Mvx.LazyConstructAndRegisterSingleton<IProjectMineralGroupReadModel>(() => new MicroServiceProjectMineralGroupReadModel(client));
            // Returning the service lets callers chain on it, as in new
            // Loopback().Register().Dispose().
            return service;
        }
    }
}
