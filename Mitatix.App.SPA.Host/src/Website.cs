/*
 * Runs the web application on a self-hosted Nancy server at the address given by the host
 * resolver. Start builds a bootstrapper from the injected dependencies, creates the host with the
 * shared configuration and starts it, writing a console line before and after. Dispose follows the
 * standard dispose pattern and stops the host. It expects Start to have run first, because webhost
 * is assigned only there.
 */
using Mitatix.App.Common.Services;
using System;

using Nancy.Hosting.Self;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host.Bootstrappers;

namespace Mitatix.App.SPA.Host
{
    public class Website : IWebsiteHost
    {
        private NancyHost webhost;
        private readonly IWebAppHostResolver _webAppHostResolver;
        private bool disposed;

        /// <summary>
        /// Chunked encoding is on, client certificates are off, localhost is not rewritten to a
        /// wildcard host, and URL reservations are created automatically when the host starts.
        /// </summary>
        private readonly HostConfiguration _hostConfiguration = new HostConfiguration()
        {
            AllowChunkedEncoding = true,
            EnableClientCertificates = false,
            RewriteLocalhost = false,
            UrlReservations = new UrlReservations()
            {
                CreateAutomatically = true
            }
        };

        private readonly IWebsiteDependencies _websiteDependencies;

        public Website(IWebsiteDependencies websiteDependencies)
        {
            _websiteDependencies = websiteDependencies;
            _webAppHostResolver = websiteDependencies.WebAppHostResolver;
        }

        public void Start()
        {
            var bootstrapper = new MitaTixBootstrapper(_websiteDependencies);
            webhost = new NancyHost(bootstrapper, _hostConfiguration, _webAppHostResolver.Host);

            Console.WriteLine("Starting website on " + _webAppHostResolver.Host.AbsoluteUri);

            webhost.Start();

            Console.WriteLine("Running website on " + _webAppHostResolver.Host.AbsoluteUri);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Console.WriteLine("Stopping website on " + _webAppHostResolver.Host.AbsoluteUri);
                    webhost.Dispose();
                    Console.WriteLine("Stopped website on " + _webAppHostResolver.Host.AbsoluteUri);
                }

                // With the flag set, later Dispose calls do nothing, so the host is disposed at
                // most once.
                disposed = true;
            }
        }
    }
}
