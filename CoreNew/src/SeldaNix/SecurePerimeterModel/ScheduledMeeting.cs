using System.Runtime.Serialization;
using Infrastructure.Model;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    /// <summary>
    /// A meeting scheduled on the service. Start and end are in the add-in's long time form.
    /// </summary>
    [DataContract]
    public class ScheduledMeeting : SecurePerimeterResponse
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "numericMeetingId")]
        public long NumericMeetingId { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// The attendees' addresses, within the participant limit.
        /// </summary>
        [DataMember(Name = "attendees", EmitDefaultValue = false)]
        public string[] Attendees { get; set; }

        [DataMember(Name = "start")]
        public long Start { get; set; }

        [DataMember(Name = "end")]
        public long End { get; set; }

        [DataMember(Name = "timezone", EmitDefaultValue = false)]
        public string Timezone { get; set; }

        [DataMember(Name = "recurrencePattern", EmitDefaultValue = false)]
        public RecurrencePattern Recurrence { get; set; }

        [DataMember(Name = "isPersonalMeeting")]
        public bool IsPersonalMeeting { get; set; }

        [DataMember(Name = "addAttendeePasscode", EmitDefaultValue = false)]
        public bool? AddAttendeePasscode { get; set; }

        [DataMember(Name = "isLargeMeeting")]
        public bool QuietMode { get; set; }

        /// <summary>
        /// Left out when null, so the service keeps the room's defaults.
        /// </summary>
        [DataMember(Name = "advancedMeetingOptions", EmitDefaultValue = false)]
        public AdvancedMeetingOptions AdvancedMeetingOptions { get; set; }
    }

    /// <summary>
    /// The invite texts of a scheduled meeting, for participants and for the moderator.
    /// </summary>
    [DataContract]
    public class ScheduledMeetingEmail : SecurePerimeterResponse
    {
        [DataMember(Name = "participantContent")]
        public string ParticipantContent { get; set; }

        [DataMember(Name = "moderatorContent")]
        public string ModeratorContent { get; set; }
    }
}
