/*
 * Request body for swapping a delegate's access token for the delegator's token; the constructor
 * presets grant_type to user_delegation, so callers set only DelegatorID and DelegateToken.
 */
using System.Runtime.Serialization;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public class DelegateOAuthRequest
        : SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "grant_type")]
        public string GrantType { get; set; }

        [DataMember(Name = "delegator_id")]
        public long DelegatorID { get; set; }

        [DataMember(Name = "delegate_token")]
        public string DelegateToken { get; set; }

        public DelegateOAuthRequest()
        {
            GrantType = "user_delegation";
        }
    }
}
