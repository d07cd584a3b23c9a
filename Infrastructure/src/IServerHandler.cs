/*
 * Server access by resource path: the typed GET returns an IServerResponse, while the stream,
 * token, POST, PUT and DELETE calls return strings.
 */
namespace Infrastructure
{
    public interface IServerHandler
    {
        T Get<T>(string resourcePath) where T : IServerResponse;

        string GetStream(string resourcePath);

        string GetAppToken(string url);

        string Post<R>(string resourcePath, R body);

        string Post(string resourcePath, byte[] request);

        string PUT<T>(string resourcePath, T body);
        string Delete(string resourcePath);
    }
}
