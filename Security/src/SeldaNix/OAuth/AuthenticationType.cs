/*
 * Lists the supported authentication kinds; each EnumMember value sets the string that member
 * serializes to.
 */
using System.Runtime.Serialization;

namespace Security.SeldaNix.OAuth
{
    [DataContract]
    public enum AuthenticationType
    {
        [EnumMember( Value = "PASSWORD" )] PASSWORD,

        [EnumMember( Value = "SAML" )] SAML,

        [EnumMember( Value = "FB" )] FB
    }
}
