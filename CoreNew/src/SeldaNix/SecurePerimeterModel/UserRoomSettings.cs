using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// The user's own meeting room: its numeric meeting id and moderator passcode.
    /// </summary>
    [DataContract]
    public class UserRoomSettings : SecurePerimeterResponse
    {
        [DataMember(Name = "numericId")]
        public long NumericId { get; set; }

        [DataMember(Name = "moderatorPasscode")]
        public string ModeratorPasscode { get; set; }
    }
}
