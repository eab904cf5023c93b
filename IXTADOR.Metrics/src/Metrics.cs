/*
 * Global access to the metrics client. If it is unset or set to null, a shared client that does
 * nothing is returned.
 */
namespace IXTADOR.Metrics
{
    public class Metrics
    {
        private static IMetricClient _internalClient;
        public static IMetricClient Client { get { return _internalClient ?? _noOpClient; } set { _internalClient = value; } }
        static IMetricClient _noOpClient = new NoOpClient();
    }
}
