/*
 * Plain bag of meeting switches held in Appointment.Options, with no logic of its own. Every flag
 * defaults to false and EncryptionType to null until a caller sets them, so an untouched instance
 * means all options off.
 */
namespace Infrastructure.Model
{

    /// <summary>
    /// Model for appointment options
    /// </summary>
    public class AppointmentOptions
    {
        public bool VideoBestFit { get; set; }

        public bool SilentEntry { get; set; }

        public bool PublishMeeting { get; set; }

        public string EncryptionType { get; set; }

        public bool ModeratorLess { get; set; }

        public bool IsModeratorLess { get; set; }

        public bool ShowAllAttendeesInMeetingInvite { get; set; }

        public bool ShowAllAttendesInIcs { get; set; }

		public bool MeetingRecording { get; set; }

        public bool MuteOnEntry { get; set; }

        public bool DisallowChat { get; set; }

        /// <summary>
        /// make video best fit as meeting's default layout
        /// </summary>
        public bool MakeDefault { get; set; }

        public bool AddAttendeePasscode { get; set; }
    }
}
