/*
 * Lets typed server replies expose a settable integer status code.
 */
namespace Infrastructure
{
    public interface IServerResponse
    {
        int StatusCode { get; set; }
    }
}
