// Stand-in for Nancy's self-host configuration, written from its caller in Mitatix.App.SPA.Host.
// AllowChunkedEncoding: a body of unknown length is sent chunked instead of buffered to learn its
// length. RewriteLocalhost: "localhost" in a base address listens on every host name ("+").
// EnableClientCertificates: kept for the caller; the stand-in reads no client certificates.
namespace Nancy.Hosting.Self
{
    public class HostConfiguration
    {
        public bool AllowChunkedEncoding { get; set; }

        public bool EnableClientCertificates { get; set; }

        public bool RewriteLocalhost { get; set; }

        public UrlReservations UrlReservations { get; set; } = new UrlReservations();
    }
}
