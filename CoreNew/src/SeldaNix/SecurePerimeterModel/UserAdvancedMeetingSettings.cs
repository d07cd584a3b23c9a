using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// The settings of the user's personal room; most options sit in AdvanceMeetingSettings.
    /// </summary>
    [DataContract]
    public class UserAdvancedMeetingSettings : SecurePerimeterResponse
    {
        [DataMember(Name = "addAttendeePasscode")]
        public bool AddAttendeePasscode { get; set; }

        [DataMember(Name = "isLargeMeeting")]
        public bool SilentEntry { get; set; }

        [DataMember(Name = "advancedMeetingOptions")]
        public AdvanceMeetingSettings AdvanceMeetingSettings { get; set; }

        public UserAdvancedMeetingSettings()
        {
            AdvanceMeetingSettings = new AdvanceMeetingSettings();
        }
    }

    [DataContract]
    public class AdvanceMeetingSettings : MeetingOptions
    {
        [DataMember(Name = "showAllAttendeesInMeetingInvite")]
        public bool ShowAllAttendeesInMeetingInvite { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [DataMember(Name = "isLargeMeeting", EmitDefaultValue = false)]
        public bool? SilentEntry { get; set; }
    }
}
