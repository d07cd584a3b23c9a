#region namespace
using Infrastructure;
using Security;
#endregion

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Hands out the authentication service and the server handler that the meeting classes
    /// share.
    /// </summary>
    public class SeldaNixMeetingHandler : IMeetingHandler
    {
        #region Properties
        /// <summary>
        /// Service For Authentication
        /// </summary>
        public IAuthenticationService<IServerResponse> AuthenticationService { get; private set; }

        /// <summary>
        /// Rest client for the SeldaNix server
        /// </summary>
        public IServerHandler ServerHandler { get; private set; }
        #endregion

        #region Constructor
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
        #endregion
    }
}
