/*
 * Request bodies for the token endpoint. OAuthRequest carries a password grant and
 * OAuthRequestRefreshToken carries a refresh grant. Each constructor presets grant_type, which
 * lets both be posted to the same token URL and still be told apart; callers fill in only the
 * credentials or the refresh token.
 */
using System.Runtime.Serialization;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public class OAuthRequest
        :SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "grant_type")]
        public string GrantType {get; set;}

        [DataMember(Name = "username")]
        public string UserName { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "access_type")]
        public string access_type { get; set; }

        public OAuthRequest()
        {
            GrantType = "password";
            // Sent with every password sign-in; the refresh token stored from that reply is what
            // OAuthRequestRefreshToken carries later.
            access_type = "get_refresh_token";
        }
    }

    [DataContract]
    public class OAuthRequestRefreshToken
        : SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "grant_type")]
        public string GrantType { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        public OAuthRequestRefreshToken()
        {
            GrantType = "refresh_token";
        }
    }
}
