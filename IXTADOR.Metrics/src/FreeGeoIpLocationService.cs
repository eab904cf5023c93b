/*
 * Looks up the caller's city and country from a geolocation web service and keeps the first
 * successful result for later calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System;

namespace IXTADOR.Metrics
{
    public class FreeGeoIpLocationService : ILocationService
    {
        private const string UNKNOWN = "Unknown";
        private Location location;

        public async Task<Location> GetLocation()
        {
            if (this.location == null)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        var response = await client.GetAsync(new Uri("http://freegeoip.net/json/"));
                        var responseString = await response.Content.ReadAsStringAsync();

                        // A reply that is not a JSON container, or that lacks the city,
                        // country_name or country_code field, throws here and ends in the catch.
                        var jsonResult = (JContainer)JsonConvert.DeserializeObject(responseString);
                        this.location = new Location(jsonResult["city"].ToString(), jsonResult["country_name"].ToString(), jsonResult["country_code"].ToString());
                    }
                }
                catch (Exception)
                {
                    // Failures are not cached, so the next call asks the service again.
                    return new Location(FreeGeoIpLocationService.UNKNOWN, FreeGeoIpLocationService.UNKNOWN, FreeGeoIpLocationService.UNKNOWN);
                }
            }

            return this.location;
        }
    }
}
