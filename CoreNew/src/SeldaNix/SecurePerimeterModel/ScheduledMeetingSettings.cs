/*
 * Data-contract settings for a scheduled meeting, extending SecurePerimeterResponse. Each setting
 * maps to a serialized name, and the encryption type travels as the text of its enum name.
 */
using System;
using Security.SeldaNix.SecurePerimeter;
using Security.SeldaNix.OAuth;
using System.Runtime.Serialization;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    [DataContract]
    public class ScheduledMeetingSettings : SecurePerimeterResponse
    {
        [DataMember(Name = "publishMeeting")]
        public bool PublishMeeting { get; set; }

        /// <summary>
        /// Only this private string is a data member, so EncryptionType round-trips by name, such
        /// as ENCRYPTED_ONLY. Enum.Parse throws for a null or unknown name, and GetName returns
        /// null for an undefined numeric value.
        /// </summary>
        [DataMember(Name = "encryptionType")]
        private string EncryptionTypeString { get { return System.Enum.GetName(typeof(EncryptionType), EncryptionType); } set { EncryptionType = (EncryptionType)System.Enum.Parse(typeof(EncryptionType), value); } }

        public EncryptionType EncryptionType { get; set; }

        [DataMember(Name = "videoBestFit")]
        public bool VideoBestFit { get; set; }

        [DataMember(Name = "showAllParticipantsInIcs")]
        public bool ShowAllParticipantsInIcs { get; set; }


        [DataMember(Name = "isModeratorLess")]
        public bool ModeratorLess { get; set; }

        [DataMember(Name = "disallowChat")]
        public bool DisallowChat { get; set; }

        [DataMember(Name = "muteParticipantsOnEntry")]
        public bool MuteParticipantsOnEntry { get; set; }

        /// <summary>
        /// QuietMode is read from and written to the isLargeMeeting key.
        /// </summary>
        [DataMember(Name = "isLargeMeeting")]
        public bool QuietMode { get; set; }
    }

}
