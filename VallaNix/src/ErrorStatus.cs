/*
 * Names HTTP status codes, and each member's value is the numeric code itself.
 */
namespace VallaNix
{
    public enum ErrorStatus:int
    {
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500,
        ServiceUnavailable = 503,
        GatewayTimeout = 504
    }
}
