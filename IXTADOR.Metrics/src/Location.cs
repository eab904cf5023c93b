/*
 * Holds a city, a country name and a country code, set once through the constructor.
 */
namespace IXTADOR.Metrics
{
    public class Location
    {
        public string City { get; private set; }
        public string CountryName { get; private set; }
        public string CountryCode { get; private set; }

        public Location(string city, string countryName, string countryCode)
        {
            this.City = city;
            this.CountryName = countryName;
            this.CountryCode = countryCode;
        }
    }
}
