/*
 * Exposes the authentication service and server handler that meeting code depends on.
 */
using Infrastructure;

namespace Security
{
	public interface IMeetingHandler
	{
		IAuthenticationService<IServerResponse> AuthenticationService { get; }

		IServerHandler ServerHandler { get; }
	}
}
