/*
 * Reply models for the token endpoints. OAuthResponse carries the access token, its lifetime, the
 * refresh token and a nested Scope holding the user ID. SAMLResponseModel carries the IdP login
 * URL that starts a browser sign-in. Both inherit StatusCode, which callers fill in from the HTTP
 * status.
 */
using System.Runtime.Serialization;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public class OAuthResponse
        : SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "scope")]
        public Scope Scope { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// ReturnAccessToken overwrites this after deserializing: 16 when the raw reply text
        /// mentions fdsCode, otherwise 0. Authorization only tests it against 0.
        /// </summary>
        [DataMember(Name = "fdsCode")]
        public int fdsCode { get; set; }
    }

    [DataContract]
    public class Scope
    {
        [DataMember(Name = "user")]
        public string User { get; set; }
    }

    [DataContract]
    public class SAMLResponseModel :SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "samlRequest")]
        public string SamlRequest { get; set; }

        [DataMember(Name = "relayState")]
        public string RelayState { get; set; }

        [DataMember(Name = "idPLoginUrl")]
        public string idPLoginUrl { get; set; }
    }

}
