/*
 * Declares token checks, login access, delegation and a data-publishing event for authentication.
 */
using System;
using Infrastructure;

namespace Security
{
	/// <summary>
	/// Because T is marked out, an implementation for a derived response type can be used as
	/// IAuthenticationService&lt;IServerResponse&gt;.
	/// </summary>
	public interface IAuthenticationService<out T> where T : IServerResponse
	{
		SeldaNix.OAuth.OAuthResponse CheckValidToken( bool? isSync = true );

		SeldaNix.OAuth.OAuthResponse GetUserLoginAccess();

		IServerResponse CheckAccessTokenValidity( string token );

		IServerResponse GetDelegationToken( int delegatorID, SeldaNix.OAuth.OAuthResponse token );

		event EventHandler DataPublisher;
	}
}
