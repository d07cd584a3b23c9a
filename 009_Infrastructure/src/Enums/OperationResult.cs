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
        BadRequest
    }
}
