using System.Runtime.Serialization;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// Sets the user's choice for one feature policy, named by name.
    /// </summary>
    [DataContract]
    public class FeaturePolicyRequestBody
    {
        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "choice")]
        public bool choice { get; set; }
    }

    [DataContract]
    public class FeaturePolicyResponseInfo
    {
        [DataMember(Name = "choice")]
        public bool choice { get; set; }
    }
}
