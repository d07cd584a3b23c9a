#region namespace
using System;
using System.Net;
using CoreNew.SeldaNix.ExceptionManager;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure.Enums;
using Infrastructure.Model;
using Security;
using Security.SeldaNix.OAuth;
using Utils;
#endregion

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Schedules, fetches, updates and deletes SeldaNix meetings. A delegated appointment is sent
    /// with the current delegator's token, any other with the signed-in user's.
    /// </summary>
    public class SeldaNixSchedule : Ischedule
    {
        #region Private
        /// <summary>
        /// Logger object.
        /// </summary>
        private static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Meeting Handler Object
        /// </summary>
        private readonly IMeetingHandler _meetinghandler;

        /// <summary>
        /// Service For Authentication
        /// </summary>
        private readonly IAuthenticationService<OAuthResponse> serverAuthObj;

        /// <summary>
        /// Maps a failed service call to its result
        /// </summary>
        private readonly ExceptionHandler _exceptionhandler = new WebExceptionHandler();
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="oAuthObj"></param>
        public SeldaNixSchedule(IMeetingHandler handler, IAuthenticationService<OAuthResponse> oAuthObj)
        {
            _meetinghandler = handler;
            serverAuthObj = oAuthObj;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Schedule a meeting of the signed-in user with the default options
        /// </summary>
        /// <returns>scheduled appointment</returns>
        public Appointment ScheduleMeeting(long sTime = 0, long eTime = 0, RecurrencePattern rp = null, string TZId = null)
        {
            return ScheduleMeeting(new Appointment { Options = null, StartTime = sTime, EndTime = eTime, Recurrence = rp, Timezone = TZId });
        }

        /// <summary>
        /// Schedule a meeting for the appointment. With no options the meeting is personal as the
        /// owner's preference says; otherwise the appointment's own flag and options are sent.
        /// A web failure reaches the caller; any other failure gives an empty Appointment.
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns>the appointment with its id, meeting id and invite texts</returns>
        public Appointment ScheduleMeeting(Appointment appointment)
        {
            try
            {
                Logger.Info(Resources.LogAddMeeting);
                OAuthResponse token = GetToken(appointment.IsDelegatedAppointment);
                if (token == null)
                {
                    return new Appointment();
                }
                if (appointment.Options == null)
                {
                    var owner = appointment.IsDelegatedAppointment ? SeldaNixDelegate.CurrentUserFeatures(true) : null;
                    appointment.IsPersonal = owner != null ? owner.IsPersonalMeeting : Configuration.Instance.IsPersonalMeeting;
                }
                string response = _meetinghandler.ServerHandler.Post<ScheduledMeeting>(string.Format(Resources.SeldaNixCreateMeetingUrl, token.Scope.User, token.AccessToken), ToScheduledMeeting(appointment));
                ScheduledMeeting meeting = Utility.Deserialize<ScheduledMeeting>(response);
                appointment.Id = meeting.Id.ToString();
                FillAppointment(meeting, appointment, token);
                appointment.ShowSingleInviteToHost = FetchFeature(appointment.IsDelegatedAppointment) ?? true;
                return appointment;
            }
            catch (WebException e)
            {
                Logger.Error(Resources.LogExcScheduleMeeting, e);
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcScheduleMeeting, e);
                return new Appointment();
            }
        }

        /// <summary>
        /// Fetch the meeting into ap. Aliases mark the appointment as delegated to their owner.
        /// </summary>
        public OperationResult GetMeeting(string Id, ref Appointment ap, string[] alias = null)
        {
            try
            {
                Logger.Info(Resources.LogGetMeeting);
                if (alias != null && alias.Length > 0)
                {
                    ap.AppointmentOwner = alias;
                    ap.IsDelegatedAppointment = true;
                }
                OAuthResponse token = GetToken(ap.IsDelegatedAppointment);
                if (token == null)
                {
                    return OperationResult.NOAUTH;
                }
                ScheduledMeeting meeting = _meetinghandler.ServerHandler.Get<ScheduledMeeting>(string.Format(Resources.SeldaNixDeleteScheduledMeetingUrl, token.Scope.User, Id, token.AccessToken));
                ap.Id = Id;
                FillAppointment(meeting, ap, token);
                return OperationResult.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcGetMeeting, e);
                return _exceptionhandler.InspectionException(e);
            }
        }

        /// <summary>
        /// Send the appointment's times, recurrence and options to its meeting, and take back its
        /// invite texts. An answer that holds no meeting leaves the meeting not updated.
        /// </summary>
        public OperationResult UpdateMeeting(ref Appointment updated)
        {
            try
            {
                Logger.Info(Resources.LogUpdateMeeting);
                OAuthResponse token = GetToken(updated.IsDelegatedAppointment);
                if (token == null)
                {
                    return OperationResult.NOAUTH;
                }
                string response = _meetinghandler.ServerHandler.PUT<ScheduledMeeting>(string.Format(Resources.SeldaNixDeleteScheduledMeetingUrl, token.Scope.User, updated.Id, token.AccessToken), ToScheduledMeeting(updated));
                ScheduledMeeting meeting = Utility.Deserialize<ScheduledMeeting>(response);
                if (meeting == null)
                {
                    Logger.Error(Resources.MeetingNotUpdated);
                    return OperationResult.Failure;
                }
                FillAppointment(meeting, updated, token);
                return OperationResult.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcUpdateMeeting, e);
                return _exceptionhandler.InspectionException(e);
            }
        }

        /// <summary>
        /// Delete the appointment's meeting from the server
        /// </summary>
        public OperationResult DeleteScheduleMeeting(Appointment appointment)
        {
            try
            {
                Logger.Info(Resources.LogDeleteMeeting);
                OAuthResponse token = GetToken(appointment.IsDelegatedAppointment);
                if (token == null)
                {
                    return OperationResult.NOAUTH;
                }
                _meetinghandler.ServerHandler.Delete(string.Format(Resources.SeldaNixDeleteScheduledMeetingUrl, token.Scope.User, appointment.Id, token.AccessToken));
                return OperationResult.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcDltScheduleMeeting, e);
                return _exceptionhandler.InspectionException(e);
            }
        }

        /// <summary>
        /// The single-invite feature of the signed-in user, or of the current delegator when
        /// forDelegator is true; null when it was not fetched.
        /// </summary>
        public bool? FetchFeature(bool forDelegator)
        {
            var features = SeldaNixDelegate.CurrentUserFeatures(forDelegator);
            if (features == null || features.IsSingleInviteEnabled == null)
            {
                return null;
            }
            return features.IsSingleInviteEnabled.Available;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The delegator's token for a delegated appointment, else the signed-in user's
        /// </summary>
        private OAuthResponse GetToken(bool isDelegated)
        {
            return isDelegated ? SeldaNixDelegate.CurrentDelegatorToken : serverAuthObj.GetUserLoginAccess();
        }

        /// <summary>
        /// The meeting to send for an appointment; with no options the room's defaults apply.
        /// </summary>
        private static ScheduledMeeting ToScheduledMeeting(Appointment ap)
        {
            var meeting = new ScheduledMeeting
            {
                Title = ap.Subject,
                Description = ap.Body,
                Attendees = ap.Attendees,
                Start = ap.StartTime,
                End = ap.EndTime,
                Timezone = ap.Timezone ?? Resources.RalsatixTimeZone,
                Recurrence = ap.Recurrence,
                IsPersonalMeeting = ap.IsPersonal
            };
            AppointmentOptions o = ap.Options;
            if (o != null)
            {
                EncryptionType encryption;
                Enum.TryParse(o.EncryptionType, out encryption);
                meeting.AddAttendeePasscode = o.AddAttendeePasscode;
                meeting.QuietMode = o.SilentEntry;
                meeting.AdvancedMeetingOptions = new AdvancedMeetingOptions
                {
                    EncryptionType = encryption,
                    DisallowChat = o.DisallowChat,
                    MeetingRecording = o.MeetingRecording,
                    ModeratorLess = o.ModeratorLess,
                    MuteOnEntry = o.MuteOnEntry,
                    VideoBestFit = o.VideoBestFit,
                    ShowAllAttendesInIcs = ap.IsPersonal ? o.ShowAllAttendeesInMeetingInvite : o.ShowAllAttendesInIcs
                };
            }
            return meeting;
        }

        /// <summary>
        /// Copy the meeting's number, type and options into the appointment, and fetch its invite
        /// texts.
        /// </summary>
        private void FillAppointment(ScheduledMeeting meeting, Appointment ap, OAuthResponse token)
        {
            ap.MeetingId = meeting.NumericMeetingId;
            ap.IsPersonal = meeting.IsPersonalMeeting;
            AdvancedMeetingOptions o = meeting.AdvancedMeetingOptions;
            if (o != null)
            {
                ap.Options = new AppointmentOptions
                {
                    AddAttendeePasscode = meeting.AddAttendeePasscode ?? false,
                    SilentEntry = meeting.QuietMode,
                    EncryptionType = o.EncryptionType.ToString(),
                    DisallowChat = o.DisallowChat,
                    MeetingRecording = o.MeetingRecording,
                    ModeratorLess = o.ModeratorLess,
                    IsModeratorLess = o.ModeratorLess,
                    MuteOnEntry = o.MuteOnEntry,
                    VideoBestFit = o.VideoBestFit,
                    ShowAllAttendesInIcs = o.ShowAllAttendesInIcs
                };
            }
            ScheduledMeetingEmail email = _meetinghandler.ServerHandler.Get<ScheduledMeetingEmail>(string.Format(Resources.SeldaNixScheduledMeetingEmailUrl, token.Scope.User, ap.Id, token.AccessToken));
            ap.ParticipantContent = email.ParticipantContent;
            ap.ModeratorContent = email.ModeratorContent;
        }
        #endregion
    }
}
