using System.Runtime.Serialization;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// Sets the default join endpoint, "BROWSER" or "DESKTOP".
    /// </summary>
    [DataContract]
    public class SalesModeFeaturePolicyRequestBody
    {
        [DataMember(Name = "defaultEndpoint")]
        public string defaultEndpoint { get; set; }
    }

    [DataContract]
    public class SalesModeFeatureResponseInfo
    {
        [DataMember(Name = "defaultEndpoint")]
        public string defaultEndpoint { get; set; }
    }
}
