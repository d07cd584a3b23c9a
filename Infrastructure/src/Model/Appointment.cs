/*
 * Mutable meeting record holding ids, subject, times, recurrence, attendees, raw link contents and
 * a set of state flags, with further switches in a nested AppointmentOptions. Join links are not
 * stored as parsed values: ModeratorLink and ParticipantLink parse the raw content strings each
 * time they are read.
 */
using System;
using Utils;

namespace Infrastructure.Model
{
    /// <summary>
    /// Appointment model for data interaction.
    /// </summary>
    public class Appointment : ICloneable
    {
        public AppointmentOptions Options { get; set; }

        /// <summary>
        /// Builds a new LinkInfo from ModeratorContent on every read, so cache the result when
        /// reading several of its fields.
        /// </summary>
        public LinkInfo ModeratorLink
        {
            get
            {
                return new LinkInfo(ModeratorContent);
            }
        }

        public LinkInfo ParticipantLink
        {
            get
            {
                return new LinkInfo(ParticipantContent);
            }
        }

        public string NewId { get; set; }
        
        public string PreviousId { get; set; }
        
        public string Id { get; set; }

        public long MeetingId { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string Location { get; set; }

        public long StartTime { get; set; }

        public long EndTime { get; set; }

        public bool RemainderSet { get; set; }

        public int RemainderMinutesBeforeStart { get; set; }

        public string Importance { get; set; }

        public string BusyStatus { get; set; }

        public string ParticipantContent { get; set; }

        public string ModeratorContent { get; set; }

        public RecurrencePattern Recurrence { get; set; }

        public bool IsSend { get; set; }

        public bool IsDraft { get; set; }

        public bool IsRecurring { get; set; }

        public bool IsPersonal { get; set; }

        public bool JoinLinkChanged { get; set; }

        /// <summary>
        /// True whenever Id is non-empty; no other field is consulted.
        /// </summary>
        public bool IsModerator
        {get { if (string.IsNullOrEmpty(Id)) return false; else return true; }}

        public string[] AppointmentOwner { get; set; }

        public string[] Attendees { get; set; }

        public bool IsDelegatedAppointment { get; set; }

        public bool IsMeetingChanged { get; set; }

        /// <summary>
        /// Three-state value: null is separate from false, so check HasValue before reading Value.
        /// </summary>
        public bool? IsPassCodeModified { get; set; }

        public string Timezone { get; set; }

        public bool IsModelAppointmentSaved { get; set; }

        public bool ShowSingleInviteToHost { get; set; }

        /// <summary>
        /// Options is created here so callers can set option flags without a null check.
        /// </summary>
        public Appointment()
        {
            Options = new AppointmentOptions();
            
        }

        /// <summary>
        /// Copies only Id and four flags: IsMeetingChanged, IsDelegatedAppointment, IsPersonal and
        /// ShowSingleInviteToHost. Everything else, including subject, times and attendees, keeps
        /// its constructor default, and Options is a fresh instance.
        /// </summary>
        public object Clone()
        {
            try
            {
                return new Appointment()
                {
                    Id = this.Id,
                    IsMeetingChanged = this.IsMeetingChanged,
                    IsDelegatedAppointment = this.IsDelegatedAppointment,
                    IsPersonal = this.IsPersonal,
                    ShowSingleInviteToHost = this.ShowSingleInviteToHost
                };
            }
            catch (Exception ex)
            {
                return new Appointment() ;
            }
        }
    }
}
