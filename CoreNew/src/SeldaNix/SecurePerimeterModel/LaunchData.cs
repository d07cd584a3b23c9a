using System.Runtime.Serialization;
using Infrastructure.Model;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// What the installed app is handed to join a meeting; serialized to JSON and Base32-encoded
    /// into the launch URL.
    /// </summary>
    [DataContract]
    public class LaunchData
    {
        [DataMember(Name = "access_token")]
        public string access_token { get; set; }

        [DataMember(Name = "meeting_id")]
        public string meeting_id { get; set; }

        [DataMember(Name = "role_passcode")]
        public string role_passcode { get; set; }

        [DataMember(Name = "user_full_name")]
        public string user_full_name { get; set; }

        public LaunchData(string token, UserInfo userdetails)
        {
            access_token = token;
        }
    }
}
