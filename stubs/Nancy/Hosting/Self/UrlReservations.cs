// Stand-in for Nancy's URL reservation settings, written from their caller in Mitatix.App.SPA.Host.
// Windows needs a URL reservation before HttpListener may listen on an address; under Mono there is
// no such reservation, so CreateAutomatically has nothing to create and only keeps the caller's value.
namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }
}
