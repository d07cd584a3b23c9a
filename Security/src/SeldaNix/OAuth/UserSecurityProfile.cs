/*
 * Extends the secure perimeter response with the user's authentication type, enterprise id and
 * identity-provider URL.
 */
using System;
using System.Runtime.Serialization;
using Infrastructure;
using Security.SeldaNix.SecurePerimeter;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public class UserSecurityProfile : SecurePerimeterResponse
    {
        /// <summary>
        /// The enum itself is not a data member, so it is read and written only as its member name
        /// through this string, e.g. SAML and "SAML".
        /// </summary>
        [DataMember( Name = "authenticationType" )]
        public string AuthenticationTypeString {
            get { return Enum.GetName( typeof(AuthenticationType), AuthenticationType ); }
            // Enum.Parse is case-sensitive and throws on null or unknown names, so an incoming
            // "saml" fails deserialization.
            set { AuthenticationType = (AuthenticationType) Enum.Parse( typeof(AuthenticationType), value ); }
        }

        public AuthenticationType AuthenticationType { get; set; }

        [DataMember( Name = "enterpriseId" )]
        public long EnterpriseId { get; set; }

        [DataMember( Name = "idpURL" )]
        public string IdpUrl { get; set; }
    }
}
