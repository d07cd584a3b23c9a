/*
 * Data contract for the token endpoint's reply. GetAppToken deserializes into it and reads only
 * AccessToken.
 */
using System.Runtime.Serialization;

namespace Infrastructure
{
    [DataContract]
    public class AppAccessTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }
        [DataMember(Name = "scope")]
        public AuthScope Scope { get; set; }
    }
}
