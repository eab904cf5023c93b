namespace IXTADOR.Shared.Services.Authentication
{
    /// <summary>
    /// One HTTP header, name and value, as added to a request.
    /// </summary>
    public class HttpHeader
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
