using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// One feature of a user: whether it is on for the user, and whether the user may change it.
    /// </summary>
    [DataContract]
    public class FeatureInfo : SecurePerimeterResponse
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "available")]
        public bool Available { get; set; }

        [DataMember(Name = "editable")]
        public bool Editable { get; set; }
    }
}
