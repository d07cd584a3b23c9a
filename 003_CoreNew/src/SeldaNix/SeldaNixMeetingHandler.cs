using Infrastructure;
using Security;

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Hands out the authentication service and the server handler that the meeting classes
    /// share.
    /// </summary>
    public class SeldaNixMeetingHandler : IMeetingHandler
    {
        /// <summary>
        /// Service For Authentication
        /// </summary>
        public IAuthenticationService<IServerResponse> AuthenticationService { get; private set; }

        /// <summary>
        /// Rest client for the SeldaNix server
        /// </summary>
        public IServerHandler ServerHandler { get; private set; }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="authenticationService"></param>
        /// <param name="serverHandler"></param>
        public SeldaNixMeetingHandler(IAuthenticationService<IServerResponse> authenticationService, IServerHandler serverHandler)
        {
            AuthenticationService = authenticationService;
            ServerHandler = serverHandler;
        }
    }
}
