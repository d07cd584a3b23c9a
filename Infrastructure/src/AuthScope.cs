/*
 * Nested scope object of a token reply, mapping its single app field.
 */
using System.Runtime.Serialization;

namespace Infrastructure
{
    [DataContract]
    public class AuthScope
    {
        [DataMember(Name = "app")]
        public string App { get; set; }
    }
}
