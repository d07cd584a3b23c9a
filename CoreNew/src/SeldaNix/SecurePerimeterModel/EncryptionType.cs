/*
 * Data-contract enum whose serialized names equal the member names, with numeric values 0 to 2.
 */
using System.Runtime.Serialization;

namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    [DataContract]
    public enum EncryptionType
    {
        [EnumMember(Value = "NO_ENCRYPTION")]  
        NO_ENCRYPTION = 0,
        [EnumMember(Value = "ENCRYPTED_ONLY")]  
        ENCRYPTED_ONLY = 1,
        [EnumMember(Value = "ENCRYPTED_OR_PSTN_ONLY")]
        ENCRYPTED_OR_PSTN_ONLY = 2
    }
}
