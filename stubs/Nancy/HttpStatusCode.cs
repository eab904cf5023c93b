// Stand-in for Nancy's HttpStatusCode, written from its callers in Mitatix.App.SPA.Host: the codes
// they name (and 405, which the stand-in's router answers); any other code casts in by number.
namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        NoContent = 204,
        BadRequest = 400,
        NotFound = 404,
        MethodNotAllowed = 405,
        InternalServerError = 500
    }
}
