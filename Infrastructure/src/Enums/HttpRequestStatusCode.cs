/*
 * Maps HTTP status codes to named values, with Unknown as the zero default; ConnectionFailure and
 * IgnoreSSO use numbers above the standard HTTP range.
 */
namespace Infrastructure.Enums
{
    public enum HttpRequestStatusCode
    {
        // General Errors
        Unknown = 0,
        OK = 200,
        Create = 201,
        BadRequest = 400,
        UnAuthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        ProxyAuthenticationRequired = 407,
        Upgrade = 438,
        InternalServerError = 500,
        BadGateway = 502,

        // Service Errors
        ConnectionFailure = 601,

        // Special Case to ignore SSO
        IgnoreSSO = 1000
    }
}
