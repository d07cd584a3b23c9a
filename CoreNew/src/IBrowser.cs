/*
 * Contract for opening a URL in a browser, returning whether that succeeded.
 */
namespace CoreNew
{
    public interface IBrowser
    {
        bool BrowserLaunch(string url);
    }
}
