/*
 * Connects Outlook appointment items to a meeting service: it creates, updates, joins and deletes
 * service meetings and writes their join text, location and user properties into the Outlook item.
 * The scheduling paths (ScheduleMeeting, Calender_ScheduleMeeting) create the service meeting and
 * a new Outlook item, then pass both to AddMeeting to write the invite. EditMeetingSettings
 * applies dialog choices through SetAppointmentOptions and UpdateMeeting. Per-user feature flags
 * choose between a dotted single-invite layout and separate participant and organizer sections,
 * carried between calls in static Client fields; dialogs, analytics, Mixpanel timing and log
 * upload use the injected services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Analytics;
using Analytics.Interfaces;
    using CoreNew;
using CoreNew.SeldaNix;
    using CoreNew.SeldaNix.Models;
    using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Extension;
using Infrastructure.Model;
using Microsoft.Office.Interop.Outlook;
using MixPanelEventProcessor;
using MessagingService;
using MessagingService.Enum;
using Microsoft.Win32;
using OutlookClient.CalendarActions;
using OutlookClient.Extension;
using OutlookClient.Wrappers;
using Security.SeldaNix.OAuth;
using Utils;
using Exception = System.Exception;
namespace OutlookClient
{
    /// <summary>
    /// Extends Client, whose MeetingMedium, DataMedium, AnalyticsManager and LogUploader are filled
    /// by the constructor and used by the service calls below. The static fields and static helpers
    /// are shared by every instance, so a flag written by one instance is seen by all.
    /// </summary>
    public class Outlook : Client
    {
        #region -- Declarations --

        /// <summary>
        /// Static so that the static helpers such as TrackDelimiterTampering,
        /// GetAppointmentRecurrence and HandleAppointmentSendFailure can log without an instance.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Set by the constructor; AddToMixpanelQueue and AddToMixPanelTimerDictionary fall back to
        /// MixPanelEventManager.Instance and start it while this is still null, so the static
        /// tracking paths also work before any instance has been built.
        /// </summary>
        private static IMixPanelEventManager MixPanelManager = null;
        // Company specific Constants.
        private static string RALSATIX_TestCompany = "RALSATIX MEET TEST";
        /// <summary>
        /// Wrapped in braces, this value is the marker AddMeeting appends to Companies and
        /// HandleAppointmentSendFailure removes again; both places build the braced form the same
        /// way and must stay in step.
        /// </summary>
        private static string RALSATIX_Company = "SeldaNix";
        /// <summary>
        /// Inspector of the item last written by AddMeeting or UpdateMeeting, read from the item so
        /// FormatContent and UpdateUrl run on that item's open window.
        /// </summary>
        private Inspector _currentInspector;
        /// <summary>
        /// Puts the enterprise domain into the {0} slot of userRoomSettingsUrl: a domain "acme" is
        /// inserted as "acme." so it forms a subdomain, while an empty domain, as EnterpriseDomain
        /// returns when there is no user entry or on error, leaves the slot blank.
        /// </summary>
        public string UserRoomSettingsUrl
        {
            get
            {
                var domain = EnterpriseDomain();
                if (!string.IsNullOrEmpty(domain))
                    domain = domain + ".";
                return string.Format(userRoomSettingsUrl, domain);
            }
        }
        /// <summary>
        /// The same dotted delimiter GetHeader returns for single invites; TrackDelimiterTampering
        /// searches the RTF body for it to decide whether the invite block is still intact.
        /// </summary>
        private static string plainheadersingleinvite = ".......................................";
        private Microsoft.Office.Interop.Outlook.Application outlookApp;
        /// <summary>
        /// Raised by one after each successful ScheduleMeeting display.
        /// </summary>
        public int sched_flag = 0;
        public int sched_flag_cal = 0;
        /// <summary>
        /// Set to "NonCal" by ScheduleMeeting and to "Cal" by Calender_ScheduleMeeting;
        /// UpdateMeeting reads it after re-creating a meeting to restart the matching Mixpanel
        /// timer key.
        /// </summary>
        public string typeOfMeeting;
        /// <summary>
        /// The {0} slot takes either an empty string or the enterprise domain with a trailing dot,
        /// as built by UserRoomSettingsUrl.
        /// </summary>
        public static string userRoomSettingsUrl = "https://{0}seldanix.com/settings/room-settings";
        /// <summary>
        /// The {0} slot receives UserRoomSettingsUrl when single-invite bodies are built; when
        /// AllowModeratorUrl is false, AddMeeting and UpdateMeeting use an empty string in its
        /// place for that one body.
        /// </summary>
        private static string localModeratorInformation = "Is this your meeting? Do you need your {0}?";
        /// <summary>
        /// Returns the Outlook item behind the active inspector, or null when nothing is active,
        /// the active item is not an inspector container, its appointment is not an
        /// OutlookAppointmentContainer, or any of these reads throws (the error is logged).
        /// </summary>
        public AppointmentItem ActiveAppointment
        {
            get
            {
                try
                {
                    if (OutlookActiveItems.ActiveItem != null)
                    {
                        var olContainer = OutlookActiveItems.ActiveItem as OutlookInspectorContainer;
                        if (olContainer != null && olContainer.Appointment is OutlookAppointmentContainer)
                        {
                            return (olContainer.Appointment as OutlookAppointmentContainer).Item;
                        }
                        return null;
                    }
                    return null;
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);

                    return null;
                }
            }
        }

        /// <summary>
        /// A null static flag means FetchSingleInviteFeature has not set it, and counts as true, so
        /// the dotted single-invite layout is the default.
        /// </summary>
        public static bool GetSingleInvite
        {
            get
            {
                if (Client.ShowSingleInviteToHost == null)
                    return true;
                else return (bool)Client.ShowSingleInviteToHost;
            }
        }

        /// <summary>
        /// Reads the service appointment that AddMeeting attached to the active inspector's
        /// container; no server call is made.
        /// </summary>
        public Appointment ActiveModelAppointment
        {
            get
            {
                return GetActiveModelAppointment();
            }
        }

        #endregion -- Declaration Ends --

        #region -- Constructor --

        /// <summary>
        /// Stores the injected services on the Client base and starts the analytics processor so
        /// PostUIData can enqueue straight away. enablesingleinvitesection is written to the static
        /// Client.ShowSingleInviteToHost, which every instance and GetSingleInvite share until
        /// FetchSingleInviteFeature overwrites it, and the Mixpanel manager passed in replaces the
        /// static one for all instances.
        /// </summary>
        public Outlook(Microsoft.Office.Interop.Outlook.Application app, string version, IMeetingBehavior meetingbehavior, IDataService dataservice, IIndigoAnalytics indigo, IMixPanelEventManager _mixpanelEventManger, ILogUploader logUploader, bool enablesingleinvitesection = true)
        {
            Version = version;

            Type = ClientType.OUTLOOK;

            MeetingMedium = meetingbehavior;
            DataMedium = dataservice;
            AnalyticsManager = indigo;
            LogUploader = logUploader;

            this.outlookApp = app;

            Client.ShowSingleInviteToHost = enablesingleinvitesection;
            AnalyticsManager.StartProcessor();
            MixPanelManager = _mixpanelEventManger;
        }
        #endregion -- Constructor Ends --

        #region -- Join Meeting Methods --

        /// <summary>
        /// Opens the meeting behind url either in an installed desktop launcher or in the browser,
        /// choosing the code to pass from login state, calendar ownership and the passcode stored
        /// on the active item. Returns false for an empty url or when anything throws, without
        /// logging; otherwise true after the launch call.
        /// </summary>
        public bool JoinMeeting(string url, MixPanelEventInfo mp_obj = null)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    return false;

                var appointment = ActiveAppointment;
                var identityCode = string.Empty;

                // The passcode comes from the user property AddMeeting and UpdateMeeting write;
                // with no active Outlook appointment it stays empty.
                if (appointment != null)
                    identityCode = (string)appointment.GetUserPropertyVal("Moderator passcode");

                // The url is set as ParticipantContent on a throwaway Appointment, and every
                // launch below reads its meeting id and code from that Appointment's
                // ParticipantLink.
                var ap = new Appointment();
                ap.ParticipantContent = url;

                // True when either of the two launcher names yields a non-empty path from
                // Utility.GetLauncherPath; the app launch is then used on every branch below.
                var islauncherinstalled = !string.IsNullOrEmpty(Utility.GetLauncherPath("ralsatix")) || !string.IsNullOrEmpty(Utility.GetLauncherPath("bjnb")) ? true : false;
                // Code for browser launches: with a launcher, the participant code; without one,
                // the stored moderator passcode when it exists and the item is a meeting, else the
                // participant code. Example: no launcher, passcode "1234", status olMeeting gives
                // "1234".
                string moderatorcode = islauncherinstalled ? ap.ParticipantLink.Code : (!string.IsNullOrEmpty(identityCode) && (appointment.MeetingStatus == OlMeetingStatus.olMeeting)) ? identityCode : ap.ParticipantLink.Code;

                string name = Configuration.Instance.UserFullName;
                if (!string.IsNullOrEmpty(name))
                {
                    // Keeps only the part before the first '@', so "jo@host" is passed as "jo"; a
                    // name without '@' is used unchanged.
                    name = name.Split('@').Length > 1 ? name.Split('@')[0] : name;
                }

                // Logged-in users always get the participant code in the app, or moderatorcode in
                // the browser.
                if (Configuration.Instance.LoggedIn)
                {
                    if (islauncherinstalled)
                    {
                        MeetingMedium.LaunchHandler.LaunchByApp(string.Empty, ap.ParticipantLink.MeetingId, ap.ParticipantLink.Code, name);
                    }
                    else
                    {
                        MeetingMedium.LaunchHandler.LaunchByBrowser(ap.ParticipantLink.MeetingId, moderatorcode);
                    }
                }
                else
                {
                    // Logged out, on the user's own calendar, with a stored passcode on a meeting
                    // item: the app launch receives the moderator passcode rather than the
                    // participant code. Shared calendars always fall to the participant branches.
                    if (OutlookActiveItems.GetActiveSharedCalenderInformation() == null && !string.IsNullOrEmpty(identityCode) && (appointment.MeetingStatus == OlMeetingStatus.olMeeting))
                    {
                        if (islauncherinstalled)
                        {
                            MeetingMedium.LaunchHandler.LaunchByApp(string.Empty, ap.ParticipantLink.MeetingId, identityCode, name);
                        }
                        else
                        {
                            MeetingMedium.LaunchHandler.LaunchByBrowser(ap.ParticipantLink.MeetingId, moderatorcode);
                        }
                    }
                    else if (islauncherinstalled)
                    {
                        MeetingMedium.LaunchHandler.LaunchByApp(string.Empty, ap.ParticipantLink.MeetingId, ap.ParticipantLink.Code, name);
                    }
                    else
                    {
                        MeetingMedium.LaunchHandler.LaunchByBrowser(ap.ParticipantLink.MeetingId, moderatorcode);
                    }
                }

                // Fills the caller's Mixpanel event for queuing after the launch; Subject falls
                // back to an empty string when the throwaway Appointment's Subject is null or
                // empty.
                if (mp_obj != null)
                {
                    mp_obj.MeetingId = ap.ParticipantLink.MeetingId;
                    mp_obj.Subject = !string.IsNullOrEmpty(ap.Subject) ? ap.Subject : "";
                }

                return true;
            }
            catch (Exception) { return false; }
        }

        #endregion -- Join Meeting Methods End --

        #region -- Schedule Meeting Methods --

        /// <summary>
        /// Copies the start and end (each read in its own time zone and turned into a long by
        /// DateTimeToLong), the subject and the given zone's Id into ap. Recurrence is added only
        /// for a recurring series master, so occurrences and exceptions get none. On error it logs
        /// and returns ap with whatever fields were set before the failure.
        /// </summary>
        public Appointment Appt_PopulateTimezoneRecurrenceDetails(AppointmentItem olAp, Appointment ap, TimeZoneInfo tzone)
        {
            try
            {

            long starttime = olAp.StartInStartTimeZone.DateTimeToLong();
            long endtime = olAp.EndInEndTimeZone.DateTimeToLong();
            if (olAp.IsRecurring && olAp.RecurrenceState == OlRecurrenceState.olApptMaster)
            {
                ap.Recurrence = GetAppointmentRecurrence(olAp.GetRecurrencePattern());
            }

            ap.Timezone = tzone.Id;
            ap.StartTime = starttime;
            ap.EndTime = endtime;
            ap.Subject = olAp.Subject;

            return ap;
            }
            catch (Exception e)
            {
                Logger.Error("Error in populating Reccurrence/Timezone/StartTime details : " + e);
                return ap;
            }

        }
        /// <summary>
        /// Copies option values from the settings dialog data onto ap.Options. ispersonal picks the
        /// key set: Opti* keys for a personal meeting room, ses* keys for a session meeting.
        /// JoinLinkChanged is true when ap.IsPersonal, which EditMeetingSettings sets to the old
        /// value before calling, differs from the dialog's optIsPersonal. Exceptions are logged and
        /// rethrown to the caller.
        /// </summary>
        public void SetAppointmentOptions(Appointment ap, Dictionary<eKey, string> data, bool ispersonal)
        {
            try
            {
                var selectedAp = ap;
                if (selectedAp != null)
                {
                    Logger.Info(Resource.LogSetAppointmentOption);

                    if (ispersonal)
                    {
                        selectedAp.JoinLinkChanged = (selectedAp.IsPersonal != data.GetValue(eKey.optIsPersonal)) ? true : false;
                        // IsPassCodeModified captures the attendee-passcode flag only the first
                        // time it is empty, so later edits keep the value the meeting started
                        // with.
                        if (!selectedAp.IsPassCodeModified.HasValue)
                            selectedAp.IsPassCodeModified = selectedAp.Options.AddAttendeePasscode;
                        // On a shared calendar the personal options are not copied; Options is set
                        // to null instead.
                        if (OutlookActiveItems.GetActiveSharedCalenderInformation() == null)
                        {
                            selectedAp.Options.AddAttendeePasscode = data.GetValue(eKey.OptiPasscode);
                                selectedAp.Options.SilentEntry = data.GetValue(eKey.OptiSilentEntry);
                            selectedAp.Options.DisallowChat = data.GetValue(eKey.OptiAllowChat);
                            selectedAp.Options.MeetingRecording = data.GetValue(eKey.OptiAllowRecording);
                            selectedAp.Options.ModeratorLess = data.GetValue(eKey.OptiIsModLess);
                            selectedAp.Options.MuteOnEntry = data.GetValue(eKey.OptiMuteAllOnEntry);
                            selectedAp.Options.VideoBestFit = data.GetValue(eKey.OptiUseScreenOrientation);
                                selectedAp.Options.ShowAllAttendeesInMeetingInvite = data.GetValue(eKey.OptiShowAttendees);
                            // GetEncryption turns the two encryption checkboxes into one of three
                            // option strings; for example encrypted plus PSTN gives
                            // "ENCRYPTED_OR_PSTN_ONLY".
                            selectedAp.Options.EncryptionType = GetEncryption(data.GetValue(eKey.OptiIsEncrypted), data.GetValue(eKey.OptiIsEncryptedPSTN));
                        }
                        else
                        {
                            selectedAp.Options = null;

                        }
                    }
                    else
                    {
                        // Same first-time capture as the personal branch, tested with == null
                        // instead of HasValue.
                        if (selectedAp.IsPassCodeModified == null)
                            selectedAp.IsPassCodeModified = selectedAp.Options.AddAttendeePasscode;
                        selectedAp.JoinLinkChanged = (selectedAp.IsPersonal != data.GetValue(eKey.optIsPersonal)) ? true : false;
                        selectedAp.Options.AddAttendeePasscode = data.GetValue(eKey.sesAssignPasscode);
                        selectedAp.Options.SilentEntry = data.GetValue(eKey.sessilentEntry);
                        selectedAp.Options.DisallowChat = data.GetValue(eKey.sesAllowChat);
                        selectedAp.Options.MeetingRecording = data.GetValue(eKey.sesAllowRecording);
                        selectedAp.Options.ModeratorLess = data.GetValue(eKey.sesModlessAllowed);
                        // The session moderator-less key feeds both ModeratorLess and
                        // IsModeratorLess, so the two always match on this branch.
                        selectedAp.Options.IsModeratorLess = data.GetValue(eKey.sesModlessAllowed);
                        selectedAp.Options.MuteOnEntry = data.GetValue(eKey.sesMuteOnEntry);
                        selectedAp.Options.VideoBestFit = data.GetValue(eKey.sesVideoOption);
                        selectedAp.Options.ShowAllAttendesInIcs = data.GetValue(eKey.sesAppicsAttendeeinvitation);
                        selectedAp.Options.EncryptionType = GetEncryption(data.GetValue(eKey.sesIsEncrypted), data.GetValue(eKey.sesIsEncryptedWithPSTN));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcsetAppointmentOption, e);
                throw e;
            }
        }

        /// <summary>
        /// Rewrites an existing Outlook item for ap. With createnew the service meeting is
        /// scheduled again as a new meeting of the opposite personal/session kind; without it the
        /// existing meeting is updated, except delegated personal meetings, which skip the server.
        /// The body is then rebuilt, the user's own text put back in front, and location and user
        /// properties refreshed. Returns true, also when ap or the item is null and nothing is
        /// done.
        /// </summary>
        public bool UpdateMeeting(AppointmentItem oAppointment, Appointment ap, bool createnew = true)
        {
            try
            {
                if (ap != null && oAppointment != null)
                {
                    Logger.Info(String.Format(Resource.LogUpdateMeeting, ap.Id));

                    //To clear local text.
                    string tempParticipatorInformation = oAppointment.TrimSingleInviteContent();

                    // The delimiter is checked before the body is rewritten; a missing delimiter
                    // is tracked under the "Update" suffix.
                    Outlook.TrackDelimiterTampering(oAppointment, "Update");

                    if (string.IsNullOrEmpty(tempParticipatorInformation))
                        tempParticipatorInformation = string.Empty;

                    // A zone id unknown to Windows makes FindSystemTimeZoneById throw, which lands
                    // in the generic catch and returns false.
                    TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(oAppointment.StartTimeZone.ID);
                    ap.Timezone = tz.Id;
                    OperationResult result = OperationResult.ERROR;
                    Appointment oldapp = null;
                    if (createnew)
                    {
                        // The clone keeps the pre-change state. Flipping IsPersonal gives the new
                        // choice because EditMeetingSettings leaves ap.IsPersonal at the old value
                        // and only passes createnew when the choice changed: an old true yields a
                        // new session meeting.
                        oldapp = (Appointment)ap.Clone();
                        ap.IsPersonal = !oldapp.IsPersonal;
                        ap = Appt_PopulateTimezoneRecurrenceDetails(oAppointment, ap, tz);
                        // The scheduled result replaces ap, and the clone's NewId records the new
                        // id so the old and new meetings are linked.
                        ap = MeetingMedium.ScheduleHandler.ScheduleMeeting(ap);
                        ap.IsModelAppointmentSaved = false;
                        if (oldapp != null)
                            oldapp.NewId = ap.Id;
                        result = OperationResult.SUCCESS;
                        try
                        {
                            if (typeOfMeeting == "Cal")
                            {
                                AddToMixPanelTimerDictionary("ScheduleButtonCal" + ap.Id);

                            }
                            else if (typeOfMeeting == "NonCal")
                            {
                                // The NonCal timer uses the "ScheduleButton" key, as ScheduleMeeting
                                // does.
                                AddToMixPanelTimerDictionary("ScheduleButton" + ap.Id);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error in adding Mixpanel tracking post update =>" + e);
                            Logger.Error("Stacktrace for Mixpanel error=>" + e.StackTrace);
                        }
                    }
                    else
                    {
                        // Only an appointment that is both delegated and personal skips the server
                        // update and counts as success.
                        if (!ap.IsDelegatedAppointment || !ap.IsPersonal)
                        {
                            result = MeetingMedium.ScheduleHandler.UpdateMeeting(ref ap);
                        }
                        else
                        {
                            result = OperationResult.SUCCESS;
                        }
                    }

                    // Any non-success result is turned into an exception so the generic catch logs
                    // it and returns false before the item is touched.
                    if (result != OperationResult.SUCCESS)
                        throw new Exception();

                    // Refreshes the shared single-invite flag before the layout is chosen.
                    FetchSingleInviteFeature();

                    // When the moderator URL feature is off, this invite gets no moderator prompt;
                    // the shared text stays for later invites.
                    var moderatorinformation = Outlook.localModeratorInformation;
                    if (!this.AllowModeratorUrl())
                        moderatorinformation = string.Empty;

                    var issingleinvite = GetSingleInvite;

                    // Single invite: dotted line, participant content, the moderator prompt
                    // carrying the room-settings address, a newline and a closing dotted line.
                    // Otherwise: participant header, participant content, organizer header and
                    // moderator content.
                    var moderatorcontent = GetHeader(false, issingleinvite) + ap.ParticipantContent;
                    moderatorcontent = issingleinvite ? moderatorcontent + string.Format(moderatorinformation, UserRoomSettingsUrl) + "\n" + GetHeader(true, issingleinvite) : moderatorcontent + GetHeader(true, issingleinvite) + ap.ModeratorContent;

                    // Assigning Body replaces the whole body with plain text; the RTF read next is
                    // Outlook's RTF form of that new text.
                    oAppointment.Body = moderatorcontent;

                    // Decoded with the system default code page; the user text kept by
                    // TrimSingleInviteContent is prepended to the new RTF and written back.
                    string str = Encoding.Default.GetString(oAppointment.RTFBody);
                    oAppointment.RTFBody = Encoding.Default.GetBytes(tempParticipatorInformation + str);
                    // Swaps the participant url in Location while keeping any other location text;
                    // see UpdateAppLocation.
                    UpdateAppLocation(oAppointment, ap);
                    // Both user properties are overwritten so JoinMeeting and CreateAppointment
                    // later read the current meeting rather than the one it replaced.
                    oAppointment.AddUserProperty("RALSATIX Mid", ap.Id);

                    oAppointment.AddUserProperty("Moderator passcode", ap.ModeratorLink.Code);

                    _currentInspector = oAppointment.GetInspector;
                    _currentInspector.FormatContent(issingleinvite, true);

                    if (oAppointment.IsRecurring)
                    {
                        Logger.Info("Updating recurring meeting : " + ap.MeetingId.ToString());
                    }

                    _currentInspector.UpdateUrl();
                }
                return true;
            }
            catch (WebException e)
            {
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw e;
                else return false;
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcUpdateMeeting, e);
                return false;
            }
        }

        /// <summary>
        /// Writes a service meeting into an Outlook item, first creating the meeting on the server
        /// when ap is null. Cancelled is true only when the user cancels the delegation prompt;
        /// IsNoAlias is true only when a shared calendar yields no aliases and no id. Returns
        /// false, leaving the item's body unchanged, when the id is empty or MeetingId is 0.
        /// </summary>
        public bool AddMeeting(AppointmentItem oAppointment, Appointment ap, out bool Cancelled, out bool IsNoAlias, MixPanelEventInfo mp_obj = null)
        {
            IsNoAlias = false;
            try
            {
                OutlookInspectorContainer container = null;
                OutlookAppointmentContainer appcontainer = null;
                // An active item that is not an inspector container leaves both null.
                if (OutlookActiveItems.ActiveItem != null)
                {
                    container = OutlookActiveItems.ActiveItem as OutlookInspectorContainer;
                    appcontainer = container?.Appointment;
                }
                Cancelled = false;
                var newappointment = false;
                // Time zone, times and recurrence are read up front, though only the creation
                // branch sends them to the server.
                TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(oAppointment.StartTimeZone.ID);
                Infrastructure.Model.RecurrencePattern recurrenceInfo = null;
                long starttime = oAppointment.StartInStartTimeZone.DateTimeToLong();
                long endtime = oAppointment.EndInEndTimeZone.DateTimeToLong();

                if (oAppointment.IsRecurring && oAppointment.RecurrenceState == OlRecurrenceState.olApptMaster)
                {
                    recurrenceInfo = GetAppointmentRecurrence(oAppointment.GetRecurrencePattern());
                }

                if (ap == null)
                {
                    newappointment = true;

                    string[] aliases = new string[0];
                    // Shared calendars are scheduled on behalf of the calendar's aliases; the
                    // user's own calendar is scheduled directly.
                    if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                    {
                        aliases = GetAlias();

                        ap = MeetingMedium.DelegateHandler.DelegateMeeting(aliases, starttime, endtime, recurrenceInfo, tz.Id);
                    }
                    else
                    {
                        ap = MeetingMedium.ScheduleHandler.ScheduleMeeting(starttime, endtime, recurrenceInfo, tz.Id);
                    }

                    // Shared calendar, no aliases and an empty id: reported through IsNoAlias
                    // rather than as an ordinary failure.
                    if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null && ap != null && string.IsNullOrWhiteSpace(ap.Id) && aliases.Length == 0)
                    {
                        IsNoAlias = true;
                        return false;
                    }

                    ap.AppointmentOwner = aliases;
                    ap.IsDraft = true;

                    if (ap != null && string.IsNullOrWhiteSpace(ap.Id))
                        return false;

                    // The prompt only applies to delegated scheduling; Cancel sets Cancelled so
                    // the caller can tell a user cancel from an error.
                    if (aliases.Length > 0)
                    {
                        if (ShowDelegationMessageBoxes(ap, aliases.First()) == DialogResult.Cancel)
                        {
                            Cancelled = true;
                            return false;
                        }
                    }

                    // The new service appointment is attached to the inspector's container only
                    // when the server returned a non-zero MeetingId, which is what
                    // ActiveModelAppointment then returns.
                    if (appcontainer != null)
                    {
                        if (ap.MeetingId != 0)
                        {
                            appcontainer.SeldaNixAppointment = ap;

                            if (container != null)
                            {
                                if (appcontainer != null)
                                {
                                    // Connects the outlook addin event with oneclick join events, so that we can disable/enable the button.
                                    appcontainer.ConnectEvents();
                                }
                            }
                        }
                    }
                }

                Logger.Info(String.Format(Resource.LogAddMeeting, ap.MeetingId));

                GetHeader(false, ap.ShowSingleInviteToHost);
                GetHeader(true, ap.ShowSingleInviteToHost);

                // The existing body is captured as RTF only when the plain Body has visible text;
                // an empty body yields an empty string.
                string appointmentbody = string.IsNullOrWhiteSpace(oAppointment.Body) ? string.Empty : Encoding.Default.GetString(oAppointment.RTFBody);
                string richtext = appointmentbody;
                // Drops the last '}' of the existing RTF so the new RTF appended after it
                // continues the same text. It is trimmed on any version but 16; on 16 only when
                // there is no "htmlrtf" or '}' is the last character, so a body ending "}\r\n"
                // keeps its brace.
                if (!string.IsNullOrEmpty(richtext) && (Settings.OutlookVersion != 16 || !richtext.Contains("htmlrtf") || richtext.LastIndexOf('}') == richtext.Length - 1))
                    richtext = richtext.Remove(richtext.LastIndexOf('}'));

                // A zero MeetingId returns false before the item's body, location or properties
                // are changed.
                if (ap.MeetingId == 0)
                {
                    return false;
                }

                // rich.Text holds only a newline, so on version 16 a new item's RTF body is
                // replaced by those bytes before content is written; richtext captured above still
                // holds the earlier content.
                if (Settings.OutlookVersion == 16 && newappointment) // Outlook 2016 has bug where in text is appended without space.
                {
                    var rich = new System.Windows.Forms.RichTextBox();
                    rich.AppendText(Environment.NewLine);
                    oAppointment.RTFBody = Encoding.Default.GetBytes(rich.Text);
                }

                var moderatorinformation = Outlook.localModeratorInformation;
                if (!this.AllowModeratorUrl())
                    moderatorinformation = string.Empty;

                // Same layout as in UpdateMeeting, with ShowSingleInviteToHost read from ap
                // instead of the shared flag.
                var moderatorcontent = GetHeader(false, ap.ShowSingleInviteToHost) + ap.ParticipantContent;
                moderatorcontent = ap.ShowSingleInviteToHost ? moderatorcontent + string.Format(moderatorinformation, UserRoomSettingsUrl) + "\n" + GetHeader(true, ap.ShowSingleInviteToHost) : moderatorcontent + GetHeader(true, ap.ShowSingleInviteToHost) + ap.ModeratorContent;
                // Two leading newlines separate the block from any user text.
                oAppointment.Body = "\n\n" + moderatorcontent;

                string str = Encoding.Default.GetString(oAppointment.RTFBody);
                // Earlier content (without its final brace) followed by the new block's RTF.
                oAppointment.RTFBody = Encoding.Default.GetBytes(richtext + str);

                // Busy status and meeting status are set on every successful add, whatever the
                // item had before.
                oAppointment.BusyStatus = OlBusyStatus.olBusy;
                oAppointment.MeetingStatus = OlMeetingStatus.olMeeting;
                // Occurrences and exceptions inherit Companies from the series master, so the
                // "{SeldaNix}" marker is added only on masters and single items.
                if (oAppointment.RecurrenceState != OlRecurrenceState.olApptOccurrence && oAppointment.RecurrenceState != OlRecurrenceState.olApptException)
                    oAppointment.Companies = string.IsNullOrWhiteSpace(oAppointment.Companies) ? "{" + RALSATIX_Company + "}" : oAppointment.Companies + "{" + RALSATIX_Company + "}";

                // An empty location gets just the participant url; otherwise UpdateAppLocation
                // replaces an existing url or appends one.
                if (string.IsNullOrWhiteSpace(oAppointment.Location))
                    oAppointment.Location = ap.ParticipantLink.Url;
                else
                    UpdateAppLocation(oAppointment, ap);

                // JoinMeeting, CreateAppointment and HandleAppointmentSendFailure read or clear
                // these user properties later.
                oAppointment.AddUserProperty("RALSATIX Mid", ap.Id);

                oAppointment.AddUserProperty("Moderator passcode", ap.ModeratorLink.Code);

                _currentInspector = oAppointment.GetInspector;
                // Property printing is suppressed before FormatContent runs on the inspector.
                oAppointment.SuppressUserPropertyPrinting();
                _currentInspector.FormatContent(ap.ShowSingleInviteToHost, true);
                _currentInspector.UpdateUrl();

                if (mp_obj != null)
                {
                    mp_obj.MeetingId = ap.MeetingId.ToString();
                    mp_obj.IsDelegated = ap.IsDelegatedAppointment.ToString();
                }

                if (oAppointment.IsRecurring && oAppointment.RecurrenceState == OlRecurrenceState.olApptMaster)
                {
                    Logger.Info("Created recurring meeting : " + ap.MeetingId.ToString());
                }

                return true;
            }
            catch (WebException e)
            {
                Cancelled = false;
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw e;
                else return false;
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcAddMeeting, e);
                Cancelled = false;

                return false;
            }
        }

        /// <summary>
        /// Creates the service meeting first, without times or zone, then a new Outlook item, then
        /// calls AddMeeting with ap already set so AddMeeting skips server creation. The item is
        /// displayed only when AddMeeting succeeds, and its result is returned.
        /// </summary>
        public bool ScheduleMeeting(MixPanelEventInfo mixp_ob, out bool isNoAlias)
        {
            isNoAlias = false;
            try
            {
                string[] aliases = new string[0];
                Appointment ap = null;
                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                {
                    aliases = GetAlias();
                    // Zero start and end and null recurrence and zone; the real times come from
                    // the Outlook item below, and ap.Timezone is filled from it.
                    ap = MeetingMedium.DelegateHandler.DelegateMeeting(aliases, 0, 0, null, null);
                }
                else
                {
                    ap = MeetingMedium.ScheduleHandler.ScheduleMeeting(0, 0, null, null);
                }

                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null && ap != null && string.IsNullOrWhiteSpace(ap.Id) && aliases.Length == 0)
                {
                    isNoAlias = true;
                    return false;
                }

                ap.AppointmentOwner = aliases;
                ap.IsDraft = true;
                if (aliases.Length > 0)
                {
                    // Cancel at the delegation prompt returns false before any Outlook item is
                    // created.
                    if (ShowDelegationMessageBoxes(ap, aliases.First()) == DialogResult.Cancel)
                        return false;
                }
                Logger.Info(string.Format(Resource.LogScheduleMeeting, ap.MeetingId));

                AppointmentItem oAppointment = OutlookActiveItems.AddNewOutlookAppointment();

                // A null item from AddNewOutlookAppointment returns false.
                if (oAppointment == null)
                    return false;

                TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(oAppointment.StartTimeZone.ID);
                ap.Timezone = tz.Id;
                // Start comes from Utility.RoundUpHour applied to now with a 30-minute step; the
                // end is always 30 minutes after it.
                oAppointment.Start = Utility.RoundUpHour(DateTime.Now, new System.TimeSpan(0, 30, 0));
                oAppointment.End = oAppointment.Start.AddMinutes(30);

                bool Cancelled = false;
                // AddMeeting's Cancelled is discarded. isNoAlias is overwritten with its value,
                // which stays false here because ap is not null.
                bool actionPerformed = AddMeeting(oAppointment, ap, out Cancelled, out isNoAlias, null);

                // The inspector is fetched before Display so it can be activated afterwards.
                Inspector inspec = oAppointment.GetInspector;

                if (actionPerformed)
                {
                    try
                    {
                        if (mixp_ob != null)
                        {
                            mixp_ob.MeetingId = ap.MeetingId.ToString();
                            mixp_ob.IsDelegated = ap.IsDelegatedAppointment.ToString();
                        }
                        Logger.Info("Success! Displaying Appointment");
                        oAppointment.Display();
                        if (inspec != null)
                        {
                            try
                            {
                                inspec.Activate();
                            }
                            catch
                            {
                                Logger.Error("Unable to activate inspector");
                            }
                        }
                        // Marks this as a non-calendar schedule, so an UpdateMeeting that
                        // re-creates the meeting restarts the "ScheduleButton" timer.
                        sched_flag = sched_flag + 1;
                        typeOfMeeting = "NonCal";
                        // A null mixp_ob is skipped, so the schedule timer is still added.
                        if (mixp_ob != null)
                        {
                            // EventName matches the timer key added below, so AddToMixpanelQueue
                            // can compute TimeTaken for this event later.
                            mixp_ob.EventName = "ScheduleButton" + ap.Id;
                            mixp_ob.EventId = "Schedule_Button_" + ap.Id;
                            mixp_ob.TrackingEvt.EventName = mixp_ob.EventName;
                        }
                        AddToMixPanelTimerDictionary("ScheduleButton" + ap.Id);
                    }
                    catch (Exception i)
                    {
                        // Errors while displaying are logged at info level and do not change the
                        // returned result.
                        Logger.Info("Error occurred in the display zone =>" + i);
                    }
                }
                return actionPerformed;
            }
            catch (WebException e)
            {
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw e;
                else return false;
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogScheduleMeeting, e);
                return false;
            }
        }

        /// <summary>
        /// Same flow as ScheduleMeeting, but start and end come from the slot selected in the
        /// calendar explorer, the service receives those times, and the item is tagged as
        /// calendar-scheduled.
        /// </summary>
        public bool Calender_ScheduleMeeting(Explorer explorer, out bool Cancelled, out bool isNoAlias, MixPanelEventInfo mp_obj)
        {
            isNoAlias = false;

            try
            {
                Cancelled = false;
                string[] aliases = new string[0];
                Appointment ap = null;

                // These defaults are always replaced: GetSelectedStartAndEndTimes takes them as
                // out parameters, which the language requires it to assign.
                DateTime start = DateTime.Now.AddHours(1.0);

                DateTime end = start.AddHours(2.0);
                Calendar.GetSelectedStartAndEndTimes(explorer, out start, out end);
                long starttime = start.DateTimeToLong();
                long endtime = end.DateTimeToLong();

                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                {
                    aliases = GetAlias();
                    // Unlike ScheduleMeeting, the selected times go to the server; zone and
                    // recurrence stay null.
                    ap = MeetingMedium.DelegateHandler.DelegateMeeting(aliases, starttime, endtime, null, null);
                }
                else
                {
                    ap = MeetingMedium.ScheduleHandler.ScheduleMeeting(starttime, endtime, null, null);
                }

                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null && ap != null && string.IsNullOrWhiteSpace(ap.Id) && aliases.Length == 0)
                {
                    isNoAlias = true;
                    return false;
                }

                ap.IsDraft = true;

                // The delegation prompt is shown only when the server returned an id and aliases
                // exist.
                if (ap.Id != null && aliases.Length > 0)
                {
                    if (ShowDelegationMessageBoxes(ap, aliases.First()) == DialogResult.Cancel)
                    {
                        Cancelled = true;
                        return false;
                    }
                }

                Logger.Info(String.Format(Resource.LogCalScheduleMeeting, ap.MeetingId));

                AppointmentItem oAppointment = OutlookActiveItems.AddNewOutlookAppointment();

                if (oAppointment == null)
                    return false;

                TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(oAppointment.StartTimeZone.ID);
                ap.Timezone = tz.Id;
                // The Outlook item gets exactly the selected slot.
                oAppointment.Start = start;
                oAppointment.End = end;

                bool cancel;
                bool actionPerformed = AddMeeting(oAppointment, ap, out cancel, out isNoAlias, null);

                Inspector inspec = oAppointment.GetInspector;

                if (actionPerformed)
                {
                    //To identify the meeting scheduled from calender section
                    oAppointment.AddUserProperty("typeOfMeeting", "Cal");

                    oAppointment.SuppressUserPropertyPrinting();
                    oAppointment.Display();
                    if (inspec != null)
                    {
                        try
                        {
                            inspec.Activate();
                        }
                        catch
                        {
                            Logger.Error("Unable to activate inspector");
                        }
                    }

                    // Marks a calendar schedule, so an UpdateMeeting that re-creates the meeting
                    // restarts the "ScheduleButtonCal" timer.
                    typeOfMeeting = "Cal";

                    if (mp_obj != null)
                    {
                        mp_obj.MeetingId = ap.MeetingId.ToString();
                        mp_obj.EventName = "ScheduleButtonCal" + ap.Id;
                        mp_obj.EventId = "Schedule_Button_Cal_" + ap.Id;
                        mp_obj.TrackingEvt.EventName = mp_obj.EventName;
                        mp_obj.IsDelegated = ap.IsDelegatedAppointment.ToString();
                    }
                    // The timer key matches mp_obj.EventName, so the time until the event is
                    // queued can be measured.
                    AddToMixPanelTimerDictionary("ScheduleButtonCal" + ap.Id);
                }

                return actionPerformed;
            }
            catch (WebException e)
            {
                Cancelled = false;
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw e;
                else return false;
            }
            catch (Exception e)
            {
                Cancelled = false;
                Logger.Error(Resource.LogExcCalScheduleMeeting, e);
                return false;
            }
        }

        #endregion -- Schedule Meeting Methods End --

        #region -- Features --

        /// <summary>
        /// Refreshes the shared single-invite flag from the server: true is passed for shared
        /// calendars, false for the user's own. When logged out the flag keeps its current value,
        /// so GetSingleInvite may still report the default true.
        /// </summary>
        public void FetchSingleInviteFeature()
        {
            if (Configuration.Instance.LoggedIn)
            {
                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                    Client.ShowSingleInviteToHost = MeetingMedium.ScheduleHandler.FetchFeature(true);
                else Client.ShowSingleInviteToHost = MeetingMedium.ScheduleHandler.FetchFeature(false);
            }
        }

        /// <summary>
        /// Refreshes the static AllowLocationUrlRemove from the user's policy when one exists and
        /// returns it; a missing policy returns the last cached value. Logged out, a missing user
        /// entry or an exception return false without touching the static flag.
        /// </summary>
        public bool IsLocationUrlRemoveAllow()
        {
            try
            {
                if (Configuration.Instance.LoggedIn)
                {
                    Dictionary<string, SeldaNixUserInitializers> uservalues = this.MeetingMedium.MeetingInitializer.GetUserValues();
                    if (uservalues != null && uservalues.ContainsKey(Configuration.Instance.UserId))
                    {
                        var featurepolicy = uservalues[Configuration.Instance.UserId].AllowLocationDelete;
                        if (featurepolicy != null)
                            Client.AllowLocationUrlRemove = featurepolicy.Available;
                        return Client.AllowLocationUrlRemove;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching location delete url feature for enterprise", e);
                return false;
            }
        }

        /// <summary>
        /// False unless logged in, the user has an entry and its policy is available; the result is
        /// not cached, so each call reads the user values again.
        /// </summary>
        public bool AllowModeratorUrl()
        {
            try
            {
                bool allowModeratorurl = false;
                if (Configuration.Instance.LoggedIn)
                {
                    Dictionary<string, SeldaNixUserInitializers> uservalues = this.MeetingMedium.MeetingInitializer.GetUserValues();
                    if (uservalues != null && uservalues.ContainsKey(Configuration.Instance.UserId))
                    {
                        var featurepolicy = uservalues[Configuration.Instance.UserId].AllowModeratorUrl;
                        if (featurepolicy != null)
                            allowModeratorurl = featurepolicy.Available;
                        return allowModeratorurl;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching allow moderator url feature for enterprise", e);
                return false;
            }
        }

        /// <summary>
        /// No login check here: returns the user's enterprise domain, or an empty string when there
        /// is no entry or on error, which leaves UserRoomSettingsUrl without a subdomain.
        /// </summary>
        public string EnterpriseDomain()
        {
            try
            {
                Dictionary<string, SeldaNixUserInitializers> uservalues = this.MeetingMedium.MeetingInitializer.GetUserValues();
                if (uservalues != null && uservalues.ContainsKey(Configuration.Instance.UserId))
                    return uservalues[Configuration.Instance.UserId].EnterpriseDomain;
                else
                    return string.Empty;
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching enterprise domain for enterprise", e);
                return String.Empty;
            }
        }

        /// <summary>
        /// True only when the user has an entry and its EnableSalesMode is available; every failure
        /// is logged and gives false.
        /// </summary>
        public bool IsSalesModeEnable()
        {
            try
            {
                Dictionary<string, SeldaNixUserInitializers> uservalues = this.MeetingMedium.MeetingInitializer.GetUserValues();
                if (uservalues != null && uservalues.ContainsKey(Configuration.Instance.UserId))
                {
                    return uservalues[Configuration.Instance.UserId].EnableSalesMode.Available;
                }
                else return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching default end point", e);
                return false;
            }
        }

        /// <summary>
        /// The token is checked before asking for the default endpoint; a failure in either step
        /// gives false.
        /// </summary>
        public bool IsBrowserDefaultEndPoint()
        {
            try
            {
                this.MeetingMedium.MeetingHandler.AuthenticationService.CheckValidToken();
                return this.MeetingMedium.MeetingInitializer.FetchDefaultEndPoint(Configuration.Instance.UserId);
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching default end point", e);
                return false;
            }
        }

        /// <summary>
        /// IsLocationUrlRemoveAllow's result is discarded; it is called for its update of the
        /// static flag.
        /// </summary>
        public void UpdateFeatures()
        {
            FetchSingleInviteFeature();
            IsLocationUrlRemoveAllow();
        }

        #endregion -- Features End --

        #region Moderator Url when organizer is middle


        /// <summary>
        /// Adds the organizer section to an item whose body lacks it, fetching the moderator
        /// content from the server. Returns true when the organizer header is already present, or
        /// when the item lacks the meeting-id property or the test-company value in Companies,
        /// leaving the item unchanged. Returns false only when an exception is caught.
        /// </summary>
        public bool UpdateModeratorContent(OutlookInspectorContainer appointmentItem)
        {
            try
            {
                AppointmentItem item = appointmentItem.Appointment.Item;
                Inspector inspector = appointmentItem.Inspector;
                Logger.Info("In Update Moderator Content");

                // Tests only for the organizer header of the separate-sections layout; dotted
                // single-invite bodies do not match here.
                if (item != null && !string.IsNullOrEmpty(item.Body) && item.Body.Contains(GetHeader(true, false)))
                    return true;


                var id = item.GetUserPropertyVal("RALSATIX Mid");
                // Only items whose Companies contains the test-company constant are rewritten.
                if (id != null && item != null && !string.IsNullOrWhiteSpace(item.Companies) && item.Companies.Contains(RALSATIX_TestCompany))
                {
                    Logger.Info("Id found is: " + id);
                    var moderatorcontent = GetModeratorContentFromServer(item, id.ToString());
                    string richText = Encoding.Default.GetString(item.RTFBody);
                    string content = item.Body;

                    // Two dash delimiters are tried in turn: the longer one first, then the
                    // shorter.
                    var richSingleinvite = "-----------------------------------------------------------------------------------------------------------------------------------";

                    var singleinvite = "-------------------------------------------------------------------------------------------------------";

                    int index = richText.IndexOf(richSingleinvite);
                    if (index == -1)
                        index = richText.IndexOf(singleinvite);

                    string previousSingleinvite = string.Empty;
                    if (index >= 0)
                    {
                        // Everything before the delimiter is kept as previousSingleinvite;
                        // richText is left holding the delimiter onward.
                        previousSingleinvite = richText.Remove(index);
                        richText = richText.Remove(0, previousSingleinvite.Length);
                    }

                    string participantcontent = string.Empty;

                    FetchSingleInviteFeature();

                    // Assigning Body and reading RTFBody turns the plain organizer text into RTF;
                    // this happens only in the separate-sections layout with non-empty content,
                    // otherwise participantcontent stays empty.
                    if (!GetSingleInvite && !string.IsNullOrEmpty(moderatorcontent))
                    {
                        item.Body = GetHeader(true, GetSingleInvite) + moderatorcontent;
                        participantcontent = Encoding.Default.GetString(item.RTFBody);
                    }

                    // The participant header is looked for before the closing brace is trimmed.
                    bool hasPartContent = richText.Contains("**PARTICIPANT");
                    // Whitespace is trimmed only for the test; when the text ends in '}', the last
                    // brace is removed so the RTF appended after continues the same document.
                    if (!string.IsNullOrEmpty(richText) && richText.Trim().LastIndexOf("}") == richText.Trim().Length - 1)
                        richText = richText.Remove(richText.LastIndexOf('}'));

                    if (hasPartContent)
                    {
                        // Each "**PARTICIPANT" in the RTF is replaced; the body is rebuilt from
                        // the text before the delimiter, the adjusted text and the organizer RTF.
                        richText = richText.Replace("**PARTICIPANT", "***PARTICIPANT");
                        item.RTFBody = Encoding.Default.GetBytes(previousSingleinvite + richText + participantcontent);
                    }
                    else
                    {
                        // Without a participant header, one is made into RTF through Body and
                        // inserted only when the original plain body lacked it, with its closing
                        // brace removed.
                        var participantheader = GetHeader(false, GetSingleInvite);
                        item.Body = participantheader;
                        string singleinviteContent = string.Empty;
                        if (!content.Contains(participantheader))
                        {
                            singleinviteContent = Encoding.Default.GetString(item.RTFBody);
                            singleinviteContent = singleinviteContent.Remove(singleinviteContent.LastIndexOf("}"));
                        }
                        item.RTFBody = Encoding.Default.GetBytes(previousSingleinvite + singleinviteContent + richText + participantcontent);
                    }

                    return true;
                }
                return true;
            }
            catch
            {
                Logger.Error("Unable to update moderator content.");
                return false;
            }
        }

        /// <summary>
        /// Returns the moderator content of the server copy, or an empty string when
        /// CreateAppointment returns null or anything throws.
        /// </summary>
        private string GetModeratorContentFromServer(AppointmentItem item, string id)
        {
            try
            {
                Appointment ap = CreateAppointment(item, id);
                if (ap != null)
                    return ap.ModeratorContent;
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region -- Delete Meeting Methods --

        /// <summary>
        /// Logs and asks the server to delete ap; failures are logged and rethrown to the caller.
        /// </summary>
        public OperationResult DeleteAppointment(Appointment ap)
        {
            try
            {
                Logger.Info(String.Format(Resource.LogDeleteMeeting, ap.Id));
                return MeetingMedium.ScheduleHandler.DeleteScheduleMeeting(ap);
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcDeleteMeeting);
                throw e;
            }
        }

        #endregion -- Delete Meeting Methods End --

        #region -- ReleaseObjects --

        /// <summary>
        /// Drops the reference to the Outlook application; after this FormAnalyticsData cannot read
        /// the version, so PostUIData returns false.
        /// </summary>
        public override void Quit()
        {
            outlookApp = null;
        }
        #endregion -- ReleaseObjects End ---

        #region -- GetAppointment Methods --

        /// <summary>
        /// Builds a service Appointment for an Outlook item, fetching it from the server by Id, or
        /// by the item's meeting-id property when Id is null. Returns null when the server gives
        /// ERROR or NOAUTH, and an Appointment with only the delegation flag set when there is no
        /// id.
        /// </summary>
        private Appointment CreateAppointment(AppointmentItem appointment, string Id)
        {
            Id = Id ?? (string)appointment.GetUserPropertyVal("RALSATIX Mid");
            try
            {
                Appointment ap = new Appointment();
                // The delegation flag is set before GetMeeting so the fetch sees it.
                if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                    ap.IsDelegatedAppointment = true;

                if (!string.IsNullOrWhiteSpace(Id))
                {
                    Logger.Info(String.Format(Resource.LogCreateAppointment, Id));

                    OperationResult opRes = MeetingMedium.ScheduleHandler.GetMeeting(Id, ref ap, null);
                    if (opRes == OperationResult.ERROR)
                    {
                        Logger.Info("Unable to fetch meeting from seldanix server");
                        return null;
                    }
                    else if (opRes == OperationResult.NOAUTH)
                    {
                        using (var owner = new Form())
                            MessageBox.Show(owner, Resource.NotAuthorizedUser, "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return null;
                    }
                }
                else
                {
                    return ap;
                }

                // After the fetch, owner, Id, body, subject and location are overwritten with the
                // Outlook item's values.
                ap.AppointmentOwner = GetAlias();
                ap.Id = Id;
                ap.Body = appointment.Body;
                ap.Subject = appointment.Subject;
                ap.Location = appointment.Location;

                // Non-moderators get the item's plain body as their participant content.
                if (!ap.IsModerator)
                {
                    ap.ParticipantContent = ap.Body;
                }

                return ap;
            }
            catch (WebException e)
            {
                // On web errors an Appointment carrying only the Id is returned, so callers get a non-null
                // result whatever the status code.
                Appointment ap = new Appointment();
                ap.Id = Id;
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    Logger.Error(Resource.InternalServerError);

                return ap;
            }
            catch (Exception e)
            {
                Appointment ap = new Appointment();
                ap.Id = Id;
                Logger.Error(Resource.LogExcCreateAppointment, e);
                return ap;
            }
        }

        /// <summary>
        /// Maps an Outlook recurrence pattern to the service model. Example: a weekly pattern every
        /// 2 weeks with no end gives Frequency 2, RecurrenceCount "0" and EndDate null. With an
        /// end, only the occurrence count is copied; EndDate is left as the model's default. On
        /// error it logs and returns an empty pattern, never null.
        /// </summary>
        public static Infrastructure.Model.RecurrencePattern GetAppointmentRecurrence(Microsoft.Office.Interop.Outlook.RecurrencePattern rp)
        {
            try
            {
                var recurrence = new Infrastructure.Model.RecurrencePattern();
                // olRecursMonthNth becomes MONTHLY; every other type is cast by numeric value.
                if (rp.RecurrenceType == OlRecurrenceType.olRecursMonthNth)
                    recurrence.RecurrenceType = RecurrenceType.MONTHLY;
                else
                    recurrence.RecurrenceType = (RecurrenceType)rp.RecurrenceType;

                recurrence.Frequency = rp.Interval;
                if (rp.NoEndDate)
                {
                    recurrence.RecurrenceCount = "0";
                    recurrence.EndDate = null;
                }
                else
                {
                    recurrence.RecurrenceCount = rp.Occurrences.ToString();
                }
                // The day mask is copied as an int, and Instance (which week of the month) becomes
                // WeekOfMonth.
                recurrence.DaysOfWeekMask = (int)rp.DayOfWeekMask;
                recurrence.DayOfMonth = rp.DayOfMonth;
                recurrence.MonthOfYear = (MonthOfYearType)rp.MonthOfYear;
                recurrence.WeekOfMonth = (WeekOfMonthType)rp.Instance;
                return recurrence;
            }
            catch (Exception e)
            {
                Logger.Error(Resource.LogExcGetAppointmentRecurrence, e);
                return new Infrastructure.Model.RecurrencePattern();
            }
        }

        /// <summary>
        /// Returns the service appointment held by the active inspector's container, or null when
        /// there is none or anything throws.
        /// </summary>
        private Appointment GetActiveModelAppointment(bool getfromserver = true)
        {
            try
            {
                if (OutlookActiveItems.ActiveItem != null)
                {
                    var olContainer = OutlookActiveItems.ActiveItem as OutlookInspectorContainer;
                    if (olContainer != null && olContainer.Appointment != null)
                        return olContainer.Appointment.SeldaNixAppointment;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Aliases of the active shared calendar, or an empty array when the user is on their own
        /// calendar; callers use Length == 0 for "no delegation".
        /// </summary>
        public string[] GetAlias()
        {
            SharedCalenderInfo sharedCalender = null;
            if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
                sharedCalender = OutlookActiveItems.GetActiveSharedCalenderInformation();

            if (sharedCalender != null)
                return sharedCalender.Aliases;
            return new string[0];
        }

        #endregion -- GetAppointment Ends --

        #region -- Settings Methods --

        /// <summary>
        /// Installs a new initializer on MeetingMedium before fetching, so later GetUserValues
        /// calls in the feature methods read the values it loads for the current user and token.
        /// </summary>
        public void Login(bool? isSync)
        {
            var initializer = new SeldaNixMeetingInitializer(MeetingMedium.MeetingHandler, MeetingMedium.MeetingHandler.AuthenticationService);
            MeetingMedium.MeetingInitializer = initializer;
            initializer.FetchUserValues(Configuration.Instance.UserId, Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token), isSync);
        }

        /// <summary>
        /// Logged out, this returns the Windows domain followed by "\Unknown User".
        /// </summary>
        public static string GetCurrentUser()
        {
            if (Configuration.Instance.LoggedIn)
                return Configuration.Instance.User;
            return Environment.UserDomainName + "\\Unknown User";
        }

        /// <summary>
        /// Returns the dialog's MessageResult, or null when the key is missing (TryGetValue sets
        /// the default) or when the call throws.
        /// </summary>
        public string ShowUpgradePopup()
        {
            try
            {
                Dictionary<eKey, string> data = DataMedium.GetData(SeldaNixDataType.UpgradePopup, null);
                string result = string.Empty;
                data.TryGetValue(eKey.MessageResult, out result);
                return result;
            }
            catch (Exception e)
            {
                Logger.Error("An error occured while retrieving the upgarde pop up value", e);
                return null;
            }
        }

        /// <summary>
        /// Shows the dialog for type and returns its answer parsed as a boolean; a missing or empty
        /// result counts as true. The data is written back through SetData whatever it holds.
        /// </summary>
        public bool ShowMessage(SeldaNixDataType type)
        {
            bool show = true;
            Dictionary<eKey, string> data = DataMedium.GetData(type, null);
            string result = string.Empty;
            data?.TryGetValue(eKey.MessageResult, out result);
            if (!string.IsNullOrEmpty(result))
                show = Convert.ToBoolean(result);
            DataMedium.SetData(data, type);
            return show;
        }

        /// <summary>
        /// Sends ap to the server only when the active inspector holds an Outlook item; otherwise
        /// ERROR. An HTTP 500 is rethrown, other failures give ERROR.
        /// </summary>
        public OperationResult UpdateMeeting(Appointment ap)
        {
            try
            {
                var olContainer = OutlookActiveItems.ActiveItem as OutlookInspectorContainer;
                if (olContainer != null && olContainer.Appointment != null && olContainer.Appointment.Item != null)
                    return MeetingMedium.ScheduleHandler.UpdateMeeting(ref ap);
                return OperationResult.ERROR;
            }
            catch (WebException e)
            {
                var response = e.Response as System.Net.HttpWebResponse;

                if (response != null && response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    throw e;
                return OperationResult.ERROR;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to update meeting", e);
                return OperationResult.ERROR;
            }
        }

        /// <summary>
        /// Refreshes the active meeting from the server, shows its settings dialog, and applies the
        /// choices. Switching between personal and session meeting re-creates the service meeting
        /// through UpdateMeeting with createnew; other changes update it in place. Returns silently
        /// when there is no active meeting, the fetch fails or the dialog returns no data.
        /// </summary>
        public void EditMeetingSettings(MixPanelEventInfo mixPanelObj)
        {
            Appointment ap = ActiveModelAppointment;
            if (ap == null)
                return;

            string[] aliases = GetAlias();
            OperationResult opRes = MeetingMedium.ScheduleHandler.GetMeeting(ap.Id, ref ap, aliases);
            if (opRes == OperationResult.ERROR)
                return;
            if (opRes == OperationResult.NOAUTH)
            {
                using (var owner = new Form())
                    MessageBox.Show(owner, Resource.NotAuthorizedUser, "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // The timer started here measures the time until the event is queued at the end.
            Dictionary<eKey, string> settings = MeetingMedium.SettingHandler.Get(ap);
            AddToMixPanelTimerDictionary("CheckInMeetingSettings");
            if (settings == null)
            {
                // The error message appears only when online and logged in; otherwise the method
                // returns silently.
                if (InternetConnectivity.CheckConnection() && Configuration.Instance.LoggedIn)
                    MessageBox.Show("Cannot fetch data from server.", "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Shared-calendar meetings are shown read-only and carry the first owner alias for the
            // dialog.
            if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
            {
                settings.Add(eKey.OptiIsEditableMeeting, false.ToString());
                if (ap != null && ap.AppointmentOwner != null && ap.AppointmentOwner.Length != 0)
                    settings.Add(eKey.DelegateOwner, ap.AppointmentOwner[0]);
            }
            else
            {
                settings.Add(eKey.OptiIsEditableMeeting, true.ToString());
            }

            // SetData fills the dialog, GetData shows it and returns the user's choices; the
            // Progress calls switch the busy indicator off while the dialog is open.
            DataMedium.SetData(settings, SeldaNixDataType.ScheduleMeetingSettings);
            DataMedium.Progress(false);
            Dictionary<eKey, string> newData = DataMedium.GetData(SeldaNixDataType.ScheduleMeetingSettings, null);
            DataMedium.Progress(true);
            if (newData == null)
            {
                DataMedium.Progress(false);
                return;
            }

            // ap.IsPersonal is set to the server's value so SetAppointmentOptions can compare it
            // with the dialog choice and set JoinLinkChanged.
            ap.IsPersonal = Convert.ToBoolean(settings[eKey.optIsPersonal]);
            bool ispersonal = newData.GetValue(eKey.optIsPersonal);
            SetAppointmentOptions(ap, newData, ispersonal);
            // On a second switch the previously created server meeting is deleted by id; on the
            // first switch its id is kept as PreviousId. Either way IsMeetingChanged becomes true
            // and the meeting is re-created.
            if (ap.JoinLinkChanged)
            {
                if (ap.IsMeetingChanged)
                {
                    Logger.Info("Delete call was made while meeting switched");
                    DeleteAppointment(new Appointment() { Id = ap.Id });
                }
                else
                {
                    ap.PreviousId = ap.Id;
                }
                ap.IsMeetingChanged = true;
                UpdateMeeting(ActiveAppointment, ap, true);
            }
            else
            {
                UpdateMeeting(ActiveAppointment, ap, false);
            }
            // Only after the update does ap take the dialog's personal choice.
            ap.IsPersonal = ispersonal;
            DataMedium.Progress(false);
            PostUIData("EVT_UA_ADVANCED_OPTIONS_CLICK");

            if (mixPanelObj != null)
            {
                mixPanelObj.EventName = "CheckInMeetingSettings";
                mixPanelObj.EventId = "Check_In_Meeting_Settings";
                mixPanelObj.TrackingEvt.EventName = mixPanelObj.EventName;
                mixPanelObj.IsDelegated = ap.IsDelegatedAppointment.ToString();
                mixPanelObj.MeetingId = ap.ModeratorLink.MeetingId;
                mixPanelObj.Subject = ActiveAppointment.Subject;
                mixPanelObj.AppointmentId = ap.Id;
                AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            }
        }

        /// <summary>
        /// Shows the default-settings dialog seeded with server settings plus sales-mode and
        /// browser-endpoint flags, then saves the result: the personal-meeting and sales-mode
        /// policies go to the server, and user settings and meeting options are stored together.
        /// Returns with the busy indicator off when settings cannot be fetched.
        /// </summary>
        public void DefaultMeetingSettings(MixPanelEventInfo mixPanelObject)
        {
            DataMedium.Progress(true);
            Dictionary<eKey, string> settings = MeetingMedium.SettingHandler.Get(null);
            if (settings == null)
            {
                DataMedium.Progress(false);
                if (InternetConnectivity.CheckConnection())
                    MessageBox.Show("Cannot fetch data from server.", "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            settings.Add(eKey.OptiIsEditableMeeting, true.ToString());
            settings.Add(eKey.SalesModeEnabled, IsSalesModeEnable().ToString());
            settings.Add(eKey.BrowserDefaultEndPoint, IsBrowserDefaultEndPoint().ToString());
            DataMedium.SetData(settings, SeldaNixDataType.DefaultSettings);
            DataMedium.Progress(false);
            Dictionary<eKey, string> newData = DataMedium.GetData(SeldaNixDataType.DefaultSettings, null);
            if (newData == null)
                return;

            DataMedium.Progress(true);
            FeaturePolicyResponseInfo featurePolicy = null;
            bool updateSalesMode = false;
            var tasks = new List<Task>();
            // When the dialog returned the endpoint key, both policy updates run as parallel tasks
            // that write the captured locals; WaitAll makes the reads below see their results. The
            // sales-mode update is passed the endpoint choice.
            if (newData.ContainsKey(eKey.BrowserDefaultEndPoint))
            {
                tasks.Add(new Task(() =>
                {
                    featurePolicy = MeetingMedium.SettingHandler.updatePersonalMeeting(Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token).Scope.User, Configuration.Instance.IsPersonalMeeting);
                }));
                tasks.Add(new Task(() =>
                {
                    updateSalesMode = MeetingMedium.SettingHandler.updateSalesMode(Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token).Scope.User, Convert.ToBoolean(newData[eKey.BrowserDefaultEndPoint]));
                }));
                tasks.ForEach(task => task.Start());
                Task.WaitAll(tasks.ToArray());
            }
            else
            {
                // Without the endpoint key only the personal-meeting policy is sent, so
                // updateSalesMode stays false and the failure line is logged.
                featurePolicy = MeetingMedium.SettingHandler.updatePersonalMeeting(Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token).Scope.User, Configuration.Instance.IsPersonalMeeting);
            }

            if (featurePolicy != null)
                Logger.Info("FeaturePolicy Response updated =>" + featurePolicy.choice.ToString());
            else
                Logger.Error("Feature policy not fetched");

            if (updateSalesMode)
                Logger.Info("SalesModeFeaturePolicy Response updated.");
            else
                Logger.Error("SalesModeFeaturePolicy not updated");

            // Update with true builds the user settings and with false the meeting options; both
            // are saved by a single Set call.
            var userSettings = (UserAdvancedMeetingSettings)MeetingMedium.SettingHandler.Update(newData, true);
            var meetingOptions = (AdvancedMeetingOptions)MeetingMedium.SettingHandler.Update(newData, false);
            MeetingMedium.SettingHandler.Set(new object[] { meetingOptions, userSettings });
            DataMedium.Progress(false);
            PostUIData("EVT_UA_DEFAULT_SETTINGS_CLICK");

            if (mixPanelObject != null)
            {
                mixPanelObject.EventName = "CheckDefaultMeetingSettings";
                mixPanelObject.EventId = "Check_Default_Meeting_Settings";
                mixPanelObject.TrackingEvt.EventName = mixPanelObject.EventName;
                AddToMixpanelQueue(mixPanelObject, mixPanelObject.EventName);
            }
        }

        /// <summary>
        /// Starts RestartOutlook.exe from the add-in's base directory, hidden and without a window,
        /// and does not wait for it.
        /// </summary>
        public void Restart()
        {
            Logger.Info("Running a batch file in a separate process.");
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "\\RestartOutlook.exe";
            Logger.Info(string.Format("File Path: {0}", filePath));
            new Process() { StartInfo = { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden, FileName = filePath, Arguments = null } }.Start();
        }

        public void About(MixPanelEventInfo mixPanelObj)
        {
            // The send-logs handler is attached only while the modal dialog is open, so a log
            // request made in it uploads once and handlers do not pile up across openings.
            DataMedium.SendLogs_Event += SendLogs_EventHandler;
            DataMedium.GetData(SeldaNixDataType.About, null);
            DataMedium.SendLogs_Event -= SendLogs_EventHandler;
            PostUIData("EVT_UA_ABOUT_CLICK");

            if (mixPanelObj != null)
            {
                mixPanelObj.EventId = "AboutBox";
                mixPanelObj.EventName = "About_Box";
                mixPanelObj.TrackingEvt.EventName = mixPanelObj.EventName;
                AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            }
        }

        public void UpgradePopUp(MixPanelEventInfo mixPanelObj)
        {
            // Same attach-for-the-dialog pattern as About; the dialog's answers then fill the
            // Mixpanel event.
            DataMedium.SendLogs_Event += SendLogs_EventHandler;
            Dictionary<eKey, string> data = DataMedium.GetData(SeldaNixDataType.O365Upgrade, null);
            DataMedium.SendLogs_Event -= SendLogs_EventHandler;
            PostUIData("EVT_UA_O365UPGRADE_CLICK");

            if (mixPanelObj != null)
            {
                mixPanelObj.EventName = "O365_PitchShown";
                mixPanelObj.TrackingEvt.EventName = mixPanelObj.EventName;
                mixPanelObj.IsO365PitchContinued = data.GetValue(eKey.O365PitchContinued).ToString();
                mixPanelObj.IsO365PitchDontShow = data.GetValue(eKey.DontShow).ToString();
                mixPanelObj.IsO365GetFromStore = data.GetValue(eKey.O365GetFromStore).ToString();
                mixPanelObj.IsAddinUninstalled = data.GetValue(eKey.AddinUninstalled).ToString();
                AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            }
        }

        #endregion -- Settings Methods End --

        #region -- PostEvents --
        /// <summary>
        /// Decodes the RTF body with the default code page and writes the re-encoded text back when
        /// it is non-empty; returns true for any non-null item unless the round trip throws.
        /// </summary>
        public bool FormatUrl(AppointmentItem olappointment)
        {
            try
            {
                if (olappointment != null)
                {
                    string body = Encoding.Default.GetString(olappointment.RTFBody);
                    if (!string.IsNullOrEmpty(body))
                        olappointment.RTFBody = Encoding.Default.GetBytes(body);
                    return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Logs and queues a "DelimiterTampered" event when the item's RTF body lacks the dotted
        /// delimiter or has no meeting url after it. Subject and a meeting id from the location go
        /// into the event. Every error, including those from the COM reads, is swallowed.
        /// </summary>
        public static void TrackDelimiterTampering(AppointmentItem olAppointment, string method)
        {
            try
            {
                string subject = !string.IsNullOrWhiteSpace(olAppointment.Subject) ? olAppointment.Subject : "";
                string meetingid = !string.IsNullOrEmpty(olAppointment.Location) && olAppointment.Location.ContainsBJNurl(0) && (olAppointment.Location.Split('/').Length > 3) ? olAppointment.Location.Split('/')[3] : "";

                var mixpanelevent = CreateMixPanelEvent("DelimiterTampered", "Delimiter_Tampered_" + method, null, null, null);

                string richText = Encoding.Default.GetString(olAppointment.RTFBody);

                int index = richText.IndexOf(Outlook.plainheadersingleinvite);

                // Two or more runs of 39 dots mean both delimiters of the single-invite block are
                // present, so nothing is tracked.
                if (Regex.Matches(richText, @"\.{39}").Count >= 2)
                    return;

                // Tampered when the delimiter is missing or no meeting url follows it.
                if (index == -1 || !richText.ContainsBJNurl(index))
                {
                    Logger.Error("DELIMITER WAS TAMPERED");

                    try
                    {
                        mixpanelevent.EventName = "DelimiterTampered";
                        mixpanelevent.EventId = "Delimiter_Tampered_" + method;
                        mixpanelevent.Subject = subject;
                        mixpanelevent.MeetingId = meetingid;
                        Outlook.AddToMixpanelQueue(mixpanelevent, "DelimiterTampered");
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Mixpanel Error tracking delimiters =>" + e);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the participant url in Location or adds one. "Room 5" becomes "Room 5 " plus
        /// the new url; "Room 5 " plus an old url becomes "Room 5 " plus the new one; a location
        /// that is only an old url becomes just the new url.
        /// </summary>
        private void UpdateAppLocation(AppointmentItem oAppointment, Appointment ap)
        {

            var url = string.IsNullOrWhiteSpace(oAppointment.Location) ? string.Empty : oAppointment.Location.GetUrl();
            if (string.IsNullOrWhiteSpace(url))
            {
                oAppointment.Location = string.IsNullOrWhiteSpace(oAppointment.Location) ? ap.ParticipantLink.Url : oAppointment.Location.Trim() + " " + ap.ParticipantLink.Url;
                return;
            }

            var trimmingLocation = string.IsNullOrWhiteSpace(oAppointment.Location) ? null : oAppointment.Location.Replace(url, string.Empty);
            if (string.IsNullOrWhiteSpace(trimmingLocation))
            {
                oAppointment.Location = ap.ParticipantLink.Url;
                return;
            }

            oAppointment.Location = trimmingLocation.Trim() + " " + ap.ParticipantLink.Url;
        }

        /// <summary>
        /// Enqueues an analytics event named eventname; any failure, such as after Quit, returns
        /// false.
        /// </summary>
        public bool PostUIData(string eventname)
        {
            try
            {
                Analytics.Analytics analyticsdata = FormAnalyticsData();

                analyticsdata.EventName = eventname;

                AnalyticsManager.EnqueueEvent(analyticsdata);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the Outlook version from the application and the enterprise and user ids from the
        /// shared Configuration.
        /// </summary>
        private Analytics.Analytics FormAnalyticsData()
        {
            return new Analytics.Analytics()
            {
                EventData =
                {
                    OutlookVersion = outlookApp.Version,
                    EnterpriseId = Configuration.Instance.EnterpriseId.ToString(),
                    EnterpriseName = Configuration.Instance.EnterpriseName,
                    UserId = Configuration.Instance.UserId
                }
            };
        }

        #endregion -- PostEvents --

        #region Mixpanel Methods

        /// <summary>
        /// Returns the new event, or null when its construction throws.
        /// </summary>
        public static MixPanelEventInfo CreateMixPanelEvent(string eventName, string eventId, string meetingId = null, string subject = null, string appointmentId = null)
        {
            MixPanelEventInfo info = null;
            try
            {
                info = new MixPanelEventInfo(eventName, _eventId: eventId, _appointmentId: appointmentId, _subject: subject, _meetingId: meetingId);
                return info;
            }
            catch (Exception e)
            {
                Logger.Error("An error occurred while creating mixpanel event", e);
                return info;
            }
        }


        /// <summary>
        /// Queues _info, first filling TimeTaken from the timer stored under timeTakenKey when one
        /// exists; errors are logged and swallowed.
        /// </summary>
        public static void AddToMixpanelQueue(MixPanelEventInfo _info, string timeTakenKey)
        {
            try
            {
                if (_info != null)
                {
                    
                    if (MixPanelManager == null)
                    {
                        MixPanelManager = MixPanelEventManager.Instance;
                        MixPanelManager.StartMixPanelEventManager();
                    }
                    if (MixPanelManager.MixpanelEventTimer.ContainsKey(timeTakenKey))
                    {
                        _info.TimeTaken = MixPanelManager.MixpanelEventTimer[timeTakenKey].CalculateTimeSpan();
                    }
                }

                MixPanelManager.AddMixPanelEvent(_info);
            }
            catch (Exception e)
            {
                Logger.Error("An error occuerd while creating mixpanel event", e);
            }
        }

        /// <summary>
        /// Starts a timer under eventName; AddToMixpanelQueue later reads it by the same key to
        /// compute TimeTaken.
        /// </summary>
        public void AddToMixPanelTimerDictionary(string eventName)
        {
            if (MixPanelManager == null)
            {
                MixPanelManager = MixPanelEventManager.Instance;
                MixPanelManager.StartMixPanelEventManager();
            }
            MixPanelManager.AddToMixpanelTimerDictionary(eventName);
        }

        /// <summary>
        /// Reads Outlook's add-in load time from the Windows application event log and queues it as
        /// a Mixpanel event, or logs that the add-in entry was not found.
        /// </summary>
        public void LogLoadTime()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "C:\\windows\\system32\\wevtutil.exe";
            // Queries the application log for the 10 newest events with id 45, newest first, as
            // text on standard output.
            startInfo.Arguments = "qe application /c:10 /rd:true /q:Event[System[(EventID=45)]]";
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            Process process = new Process() { StartInfo = startInfo };
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.Dispose();

            string addinDescription = "SeldaNix Outlook Addin allows you to schedule meeting through Outlook";
            string bootTime = "Boot Time (Milliseconds):";
            int index = output.IndexOf(addinDescription);
            if (index >= 0)
            {
                // The value starts one character after the label and runs to the next newline, so
                // "Boot Time (Milliseconds): 1500" yields "1500".
                index = output.IndexOf(bootTime, index) + bootTime.Length + 1;
                int length = output.IndexOf('\n', index) - index;
                bootTime = output.Substring(index, length);
                // Milliseconds times 10000 gives ticks; TimeOfDay then formats the span, so 1500
                // becomes "00:00:01.5000000". Only the part within one day is kept.
                DateTime loadTime = new DateTime(long.Parse(bootTime) * 10000L);
                MixPanelEventInfo loadEvent = new MixPanelEventInfo("", "", "", "", "", "", "", "", "", "", "", "");
                loadEvent.EventName = "OutlookAddInLoadTime";
                loadEvent.EventId = "Outlook_Add_In_Load_Time";
                loadEvent.TimeTaken = loadTime.TimeOfDay.ToString();
                loadEvent.TrackingEvt.EventName = loadEvent.EventName;
                AddToMixpanelQueue(loadEvent, loadEvent.EventName);
                Logger.Info(string.Format("Load time for {0}: {1}", addinDescription, loadEvent.TimeTaken));
                return;
            }
            Logger.Info("SeldaNix Outlook Addin Index not found");
        }

        #endregion Mixpanel Methods

        #region -- Logging Methods --

        /// <summary>
        /// Both handlers only log; registering twice would log each exception twice.
        /// </summary>
        public static void RegisterToExceptionEvents()
        {
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Uploads the newest log files. With a sender it shows the send-logs dialog for
        /// description and email and confirms success; without one it is an automatic upload with a
        /// fixed description, and the busy indicator is switched on.
        /// </summary>
        public void SendLogs_EventHandler(object sender = null, EventArgs e = null)
        {
            try
            {
                string description = string.Empty;
                string email = string.Empty;
                if (sender != null)
                {
                    Dictionary<eKey, string> data = DataMedium.GetData(SeldaNixDataType.SendLogs, null);
                    if (data == null)
                        return;
                    if (data.ContainsKey(eKey.LogDescription))
                        description = data[eKey.LogDescription];
                    if (data.ContainsKey(eKey.LogEmail))
                        email = data[eKey.LogEmail];
                }
                else
                {
                    DataMedium.Progress(true);
                    description = "**Auto log uploaded due to an exception occurred on meeting scheduling.**";
                }

                var logDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SeldaNix\\SeldaNix Outlook Addin\\Outlook_Log\\");
                try
                {
                    // The two most recently written files, newest first.
                    var files = logDirectory.GetFiles().OrderByDescending(file => file.LastWriteTime).Take(2);
                    if (files.Count() > 0 && files.First().Length > 0 && !string.IsNullOrEmpty(Path.GetDirectoryName(files.First().FullName)))
                    {
                        LogUploader.UploadLogs(files.First().FullName, description, email, true);
                        if (sender != null)
                            using (var owner = new Form())
                                MessageBox.Show(owner, "Logs uploaded successfully.", "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // The second-newest file is uploaded too when the newest is under 1,000,000
                    // bytes and the second is non-empty.
                    if (files.Count() > 1 && files.First().Length < 1000000L && files.ElementAt(1).Exists && files.ElementAt(1).Length > 0 && !string.IsNullOrEmpty(Path.GetDirectoryName(files.ElementAt(1).FullName)))
                    {
                        LogUploader.UploadLogs(files.ElementAt(1).FullName, description, email, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to upload logs", ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to upload logs", ex);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("Unhandled Exception occured " + e.ExceptionObject.ToString());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Error("Thread Exception occured " + e.Exception.Message + " " + e.Exception);
        }

        #endregion -- Logging Methods End --

        #region -- Helper Methods --
        /// <summary>
        /// Maps the two checkboxes to an encryption string: not encrypted gives "NO_ENCRYPTION"
        /// whatever the second flag; encrypted with PSTN gives "ENCRYPTED_OR_PSTN_ONLY", encrypted
        /// alone "ENCRYPTED_ONLY".
        /// </summary>
        string GetEncryption(bool isencrypted, bool istelephoneparticipant)
        {
            string result = string.Empty;

            if (!isencrypted)
            {
                result = "NO_ENCRYPTION";
                return result;
            }
            else if (isencrypted)
            {
                if (istelephoneparticipant)
                    result = "ENCRYPTED_OR_PSTN_ONLY";
                else
                    result = "ENCRYPTED_ONLY";

                return result;
            }

            return result;
        }

        /// <summary>
        /// In single-invite mode both headers are the same dotted line, so IsModeratorContent only
        /// matters in the separate-sections layout, where it picks the organizer or the participant
        /// header.
        /// </summary>
        public static string GetHeader(bool IsModeratorContent, bool issingleinvite)
        {
            string header = null;

            if (!issingleinvite)
            {
                if (IsModeratorContent)
                    header = "***MEETING ORGANIZER INFORMATION(THIS WILL NOT BE SENT TO PARTICIPANTS)***";
                else
                    header = "***PARTICIPANT INFORMATION***";
            }
            else
            {
                return ".......................................";
            }

            return header;
        }

        /// <summary>
        /// Delegated meetings show the delegate-schedule dialog unless the user opted out, and
        /// always return OK. A shared calendar without delegation shows an OK/Cancel notice naming
        /// the user, whose answer is returned; otherwise OK with no dialog.
        /// </summary>
        private DialogResult ShowDelegationMessageBoxes(Appointment ap, string user)
        {
            string message = string.Empty;
            DialogResult result = DialogResult.OK;
            if (ap.IsDelegatedAppointment)
            {
                string owner = Utility.GetUser(user);
                owner += "'s";
                if (!Configuration.Instance.DontShow_DelegateSchedule)
                {
                    Dictionary<eKey, string> data = DataMedium.GetData(SeldaNixDataType.DelegateSchedule, owner);
                    DataMedium.SetData(data, SeldaNixDataType.DelegateSchedule);
                }
            }
            else if (OutlookActiveItems.GetActiveSharedCalenderInformation() != null)
            {
                message = Resource.NoSeldaNixDelegation.Replace("\\n", Environment.NewLine);
                message = string.Format(message, user);
                using (var owner = new Form())
                    result = MessageBox.Show(owner, message, "SeldaNix", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            }
            return result;
        }


        /// <summary>
        /// After a failed send, shows the error and removes what AddMeeting added: the invite block
        /// from the body, the company marker from Companies, the url from Location, and the meeting
        /// id from its user property. Any error during this is logged and swallowed.
        /// </summary>
        public static void HandleAppointmentSendFailure(AppointmentItem currentAppointment, string errorMessage)
        {
            try
            {
                using (var owner = new System.Windows.Forms.Form())
                    MessageBox.Show(owner, errorMessage, Resource.caption_defaultbjn, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                if (currentAppointment != null)
                {
                    // The trimmed body text is written back as UTF-8 bytes.
                    currentAppointment.RTFBody = (Encoding.UTF8).GetBytes(currentAppointment.TrimSingleInviteContent());
                    // As in AddMeeting, occurrences and exceptions are skipped; only the first
                    // matching form is removed, checked in order: test-company value, braced
                    // marker, bare name.
                    if (currentAppointment.RecurrenceState != OlRecurrenceState.olApptOccurrence && currentAppointment.RecurrenceState != OlRecurrenceState.olApptException && !string.IsNullOrWhiteSpace(currentAppointment.Companies))
                    {
                        if (currentAppointment.Companies.Contains(RALSATIX_TestCompany))
                            currentAppointment.Companies = currentAppointment.Companies.Replace(RALSATIX_TestCompany, "");
                        else if (currentAppointment.Companies.Contains("{" + RALSATIX_Company + "}"))
                            currentAppointment.Companies = currentAppointment.Companies.Replace("{" + RALSATIX_Company + "}", "");
                        else if (currentAppointment.Companies.Contains(RALSATIX_Company))
                            currentAppointment.Companies = currentAppointment.Companies.Replace(RALSATIX_Company, "");
                    }

                    // Only the url is removed; other location text stays.
                    var url = string.IsNullOrWhiteSpace(currentAppointment.Location) ? null : currentAppointment.Location.GetUrl();
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        currentAppointment.Location = currentAppointment.Location.Replace(url, string.Empty);
                    }

                    // An empty meeting id leaves the item looking unscheduled to
                    // CreateAppointment, which returns a blank Appointment for it.
                    currentAppointment.AddUserProperty("RALSATIX Mid", string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured in send failure case as well", e);
            }
        }

        #endregion -- Helper Methods End --
    }
}
