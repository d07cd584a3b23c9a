/*
 * Data contract for a client-credentials token request, serialized under the snake_case names
 * below. The constructor fixes grant_type to client_credentials, so callers set only the client id
 * and secret.
 */
using System.Runtime.Serialization;

namespace Infrastructure
{
    [DataContract]
    public class AppAccessTokenRequest
    {
        [DataMember(Name = "grant_type")]
        public string GrantType { get; set; }

        [DataMember(Name = "client_id")]
        public string ClientId { get; set; }

        [DataMember(Name = "client_secret")]
        public string ClientSecret { get; set; }

        public AppAccessTokenRequest()
        {
            GrantType = "client_credentials";
        }
    }
}
