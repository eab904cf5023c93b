/*
 * Shape of an HTTP error payload, plus a subtype that adds borehole ids under a fixed problem
 * code; Type has no setter.
 */
using System.Net;

namespace IXTADOR.Shared.Services
{
    public class ProblemDetailsDTO
    {
        public string Code { get; set; }
        public HttpStatusCode Status { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }

        public string Type { get; }
    }

    public class InvalidStateProblemDetails : ProblemDetailsDTO
    {
        public const string ProblemCode = "422-01";
        public string[] BoreholeIds { get; set; }
    }
}
