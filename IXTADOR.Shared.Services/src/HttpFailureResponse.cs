/*
 * Exception for a failed HTTP response that turns the body into a ProblemDetailsDTO and uses its
 * Detail as Message. A null body gives details built from the reason phrase and request URI, a
 * body containing "{" goes to the parser, and any other text becomes Detail as is. If building the
 * details throws, a fallback record is made, so a body the parser rejects still yields details.
 * As<T> parses the same stored raw body into another type.
 */
using IXTADOR.Shared.Services.General.Parsing;
using System;
using System.Net;
using System.Net.Http;

namespace IXTADOR.Shared.Services
{
    public class HttpFailureResponse : HttpRequestException
    {
        private readonly HttpResponseMessage _response;
        private readonly string _responseContent;
        private readonly IResponseParser _parser;
        private readonly ProblemDetailsDTO _problemDetails;

        public HttpStatusCode Code { get; }
        public string RequestUri { get; private set; }

        private string _messageOverride;
        public override string Message
        {
            get
            {
                // Falls back to the reason phrase given to the base constructor when no Detail was
                // found, e.g. when the parser returned null details or a null Detail.
                return _messageOverride ?? base.Message;
            }
        }

        public ProblemDetailsDTO ProblemDetails
        {
            get
            {
                return _problemDetails;
            }
        }

        public HttpFailureResponse(HttpResponseMessage response, string responseContent, IResponseParser parser)
            : base(response.ReasonPhrase)
        {
            _response = response;
            Code = response.StatusCode;
            RequestUri = response.RequestMessage.RequestUri.ToString();

            _responseContent = responseContent;
            _parser = parser;

            try
            {
                if (responseContent == null)
                {
                    var detailString = response.ReasonPhrase + " " + response.RequestMessage.RequestUri?.ToString();
                    _problemDetails = new ProblemDetailsDTO()
                    {
                        Code = Code.ToString(),
                        Title = response.ReasonPhrase,
                        Detail = detailString,
                        Status = Code
                    };
                }
                else if (responseContent.Contains("{"))
                {
                    _problemDetails = _parser.ParseData<ProblemDetailsDTO>(_responseContent);
                }
                else
                {
                    // Code holds the enum name, e.g. "NotFound" for 404, while Status keeps the
                    // enum value itself.
                    _problemDetails = new ProblemDetailsDTO()
                    {
                        Code = Code.ToString(),
                        Title = response.ReasonPhrase,
                        Detail = responseContent,
                        Status = Code
                    };
                }
            }
            catch (Exception)
            {
                // Fallback detail is the reason phrase, a space, the request URI and, for a
                // non-empty body, a newline plus the body.
                var detailString = response.ReasonPhrase + " " + response.RequestMessage.RequestUri?.ToString() + (!string.IsNullOrEmpty(responseContent) ? Environment.NewLine + responseContent : "");
                _problemDetails = new ProblemDetailsDTO()
                {
                    Code = Code.ToString(),
                    Title = response.ReasonPhrase,
                    Detail = detailString,
                    Status = Code
                };
            }

            _messageOverride = _problemDetails?.Detail;
        }

        /// <summary>
        /// Unlike in the constructor, parse failures here reach the caller.
        /// </summary>
        public T As<T>()
        {
            return _parser.ParseData<T>(_responseContent);
        }
    }
}
