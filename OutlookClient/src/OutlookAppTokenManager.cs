/*
 * Fetches an app token from the server handler using the configured OAuth2 token URL, and returns
 * null if the call throws.
 */
using Analytics.Interfaces;
using System.Windows.Forms;
using Infrastructure;
namespace OutlookClient
{
    public class OutlookAppTokenManager : ITokenManager
    {
        /// <summary>
        /// The field is static, so each new instance replaces the handler that every instance uses.
        /// </summary>
        private static IServerHandler _serverhandler;

        public OutlookAppTokenManager(IServerHandler serverhandler)
        {
            _serverhandler = serverhandler;
        }

        public string GetAppToken()
        {
            try
            {
                return _serverhandler.GetAppToken(Resource.OAUTH2_TOKEN_URL);

            }
            catch
            { return null; }

        }
    }
}
