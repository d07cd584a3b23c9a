using System.Collections.Generic;
using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// What the service holds on one delegator, with the delegator's features.
    /// </summary>
    [DataContract]
    public class DelegatorAggregateInfo : SecurePerimeterResponse
    {
        [DataMember(Name = "delegator")]
        public DelegatorAggregate delegator { get; set; }
    }

    [DataContract]
    public class DelegatorAggregate
    {
        [DataMember(Name = "features")]
        public List<FeatureInfo> features { get; set; }
    }
}
