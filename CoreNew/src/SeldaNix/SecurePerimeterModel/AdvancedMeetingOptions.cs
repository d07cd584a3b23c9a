using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// Options shared by a meeting room and the personal room. Encryption travels as one
    /// EncryptionType and is read and set as two flags.
    /// </summary>
    [DataContract]
    public class MeetingOptions : SecurePerimeterResponse
    {
        [DataMember(Name = "encryptionType")]
        private string EncryptionTypeString { get { return System.Enum.GetName(typeof(EncryptionType), EncryptionType); } set { EncryptionType = (EncryptionType)System.Enum.Parse(typeof(EncryptionType), value); } }

        public EncryptionType EncryptionType { get; set; }

        [DataMember(Name = "disallowChat")]
        public bool DisallowChat { get; set; }

        [DataMember(Name = "meetingRecording")]
        public bool MeetingRecording { get; set; }

        [DataMember(Name = "moderatorLess")]
        public bool ModeratorLess { get; set; }

        [DataMember(Name = "muteParticipantsOnEntry")]
        public bool MuteOnEntry { get; set; }

        [DataMember(Name = "videoBestFit")]
        public bool VideoBestFit { get; set; }

        [DataMember(Name = "moderatorPasscode")]
        public string ModeratorPasscode { get; set; }

        public bool IsEncrypted { get { return EncryptionType != EncryptionType.NO_ENCRYPTION; } }

        /// <summary>
        /// Telephone participants may join an encrypted meeting.
        /// </summary>
        public bool IsTelePhoneParticpant { get { return EncryptionType == EncryptionType.ENCRYPTED_OR_PSTN_ONLY; } }

        /// <summary>
        /// The telephone flag counts only when the meeting is encrypted.
        /// </summary>
        public void UpdateEncryption(bool isEncrypted, bool isTelePhoneParticpant)
        {
            EncryptionType = !isEncrypted ? EncryptionType.NO_ENCRYPTION : (isTelePhoneParticpant ? EncryptionType.ENCRYPTED_OR_PSTN_ONLY : EncryptionType.ENCRYPTED_ONLY);
        }
    }

    /// <summary>
    /// The options of the user's meeting room, or of one scheduled meeting.
    /// </summary>
    [DataContract]
    public class AdvancedMeetingOptions : MeetingOptions
    {
        [DataMember(Name = "isModeratorLess")]
        public bool IsModeratorLess { get; set; }

        [DataMember(Name = "addAttendeePasscode")]
        public bool AddAttendeePasscode { get; set; }

        [DataMember(Name = "isLargeMeeting")]
        public bool SilentEntry { get; set; }

        [DataMember(Name = "showAllParticipantsInIcs")]
        public bool ShowAllAttendesInIcs { get; set; }
    }
}
