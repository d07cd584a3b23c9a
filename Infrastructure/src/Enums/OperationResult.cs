namespace Infrastructure.Enums
{
    /// <summary>
    /// Signifies what the current state of the operation is.
    /// </summary>
    public enum OperationResult
    {
        Success,
        Failure,
        Cancel,
        Unauthorized,
        BadRequest,
        Error,
        Fail,
        InProgress,
        InvalidToken,
        LoginFailed,
        AUTHFAILED = Unauthorized,
        WEBSERVICEFAILED = Error,
        WEBSERVICE_INVALIDREQUEST = BadRequest,
        SUCCESS = Success,
        ERROR = Error,
        NOAUTH = Unauthorized
    }
}
