/*
 * Model of the access-token info reply, mapping its JSON user field to user.
 */
using System.Runtime.Serialization;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public class AccessTokenInfo 
        : SecurePerimeter.SecurePerimeterResponse
    {
        [DataMember(Name = "user")]
        public string user { get; set; }
    }
}
