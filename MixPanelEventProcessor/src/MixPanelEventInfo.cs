/*
 * Carries the fields of one analytics event as strings and wraps them in a Mixpanel TrackingEvent.
 * The constructor stores the fields and builds the event with a property bag of user, enterprise,
 * version and OS values. Any failure there is swallowed, so TrackingEvt can be left null or
 * without properties. UpdateMixPanelInfo runs in the manager's consumer loop just before Track. It
 * copies the per-event fields into that bag, substituting Resource.NotApplicable for null or empty
 * values, and sets the distinct id and the launcher value.
 */
using Infrastructure.Model;
using Mixpanel;
using MixPanelEventProcessor.Properties;
using System;
using Utils;

namespace MixPanelEventProcessor
{
    public class MixPanelEventInfo
    {
        public TrackingEvent TrackingEvt { get; set; }

        public string EventName { get; set; }

        public string IsO365PitchContinued { get; set; }

        public string IsO365PitchDontShow { get; set; }

        public string IsO365GetFromStore { get; set; }

        public string IsAddinUninstalled { get; set; }

        public string EventId { get; set; }

        public string TimeTaken { get; set; }

        public string AppointmentId { get; set; }

        public string Subject { get; set; }

        public string MeetingId { get; set; }

        public string IsDelegated { get; set; }

        public string ErrorInfo { get; set; }

        /// <summary>
        /// Every parameter is optional and defaults to an empty string, which UpdateMixPanelInfo
        /// later reports as Resource.NotApplicable; only _eventName feeds the TrackingEvent created
        /// here.
        /// </summary>
        public MixPanelEventInfo(string _eventName = "", string _isO365PitchContinued = "", string _isO365PitchDontShow = "", string _isO365GetFromStore = "", string _isAddinUninstalled = "", string _eventId = "", string _timeTaken = "", string _appointmentId = "", string _subject = "", string _meetingId = "", string _errorInfo = "" , string _isDelegated = "")
        {
            EventName = _eventName;
            IsO365PitchContinued = _isO365PitchContinued;
            IsO365PitchDontShow = _isO365PitchDontShow;
            IsO365GetFromStore = _isO365GetFromStore;
            IsAddinUninstalled = _isAddinUninstalled;
            EventId = _eventId;
            TimeTaken = _timeTaken;
            AppointmentId = _appointmentId;
            Subject = _subject;
            MeetingId = _meetingId;
            ErrorInfo = _errorInfo;
            IsDelegated = _isDelegated;
            // Exceptions from building the event or its properties are discarded, so construction
            // never fails; if the TrackingEvent constructor throws, TrackingEvt stays null.
            try
            {
                TrackingEvt = new TrackingEvent(_eventName);
                TrackingEvt.Properties = CreateMixPanelTrackingEventPropertiesInstance();
            }
            catch
            {
             
            }
        }

        public  TrackingEventProperties CreateMixPanelTrackingEventPropertiesInstance()
        {
            // The bag is created outside the try, so a failure here propagates to the
            // constructor's catch and leaves Properties unset.
            TrackingEventProperties tp = new TrackingEventProperties(Resource.AccessToken);
            // If any lookup below throws, the bag is returned with only the keys assigned before
            // the failure.
            try
            {
                tp.All["User_Id"] = Configuration.Instance.UserId;
                tp.All["Enterprise_Id"] = Configuration.Instance.EnterpriseId;
                tp.All["Addin_Version"] = Settings.VersionInfo;
                tp.All["Backend_Version"] = Utility.BackendVersion;
                tp.All["Windows_Version"] = Environment.OSVersion.ToString();
                tp.All["Windows_Bitness"] = Environment.Is64BitOperatingSystem ? "x64" : "x86";
                // A null user name is recorded as "Not Logged In"; an empty string is kept as it
                // is.
                tp.All["User_Name"] = (Configuration.Instance.User != null) ? Configuration.Instance.User : "Not Logged In";
                tp.All["Service_Pack"] = Environment.OSVersion.ServicePack;
                tp.All["Outlook_Version"] = Settings.OutlookVersion.ToString();
                tp.All["PackageType"] = Utility.ReturnPackageType();
                tp.All["MailBoxServerName"] = Utility.MBServerName;
                tp.All["Enterprise_Name"] = Configuration.Instance.EnterpriseName;
                return tp;
            }
            catch
            {
                return tp;
            }
        }

        /// <summary>
        /// Fills the per-event keys on the item's existing property bag in place, so it must run
        /// after construction has set TrackingEvt and Properties. Each key follows the same rule: a
        /// null or "" MeetingId gives Resource.NotApplicable, while "4711" is copied unchanged.
        /// </summary>
        public static void UpdateMixPanelInfo(MixPanelEventInfo item)
        {
            string meetingLaunchedBy = null;
            item.TrackingEvt.Properties.All["Meeting_Id"] = string.IsNullOrEmpty(item.MeetingId) ? Resource.NotApplicable : item.MeetingId;
            item.TrackingEvt.Properties.All["Meeting_Subject"] = string.IsNullOrEmpty(item.Subject) ? Resource.NotApplicable : item.Subject;
            item.TrackingEvt.Properties.All["Time_Taken"] = string.IsNullOrEmpty(item.TimeTaken) ? Resource.NotApplicable : item.TimeTaken;
            item.TrackingEvt.Properties.All["Is_Addin_Uninstalled"] = string.IsNullOrEmpty(item.IsAddinUninstalled) ? Resource.NotApplicable : item.IsAddinUninstalled;
            item.TrackingEvt.Properties.All["Is_O365_GetStore"] = string.IsNullOrEmpty(item.IsO365GetFromStore) ? Resource.NotApplicable : item.IsO365GetFromStore;
            item.TrackingEvt.Properties.All["Is_O365_PitchContinue"] = string.IsNullOrEmpty(item.IsO365PitchContinued) ? Resource.NotApplicable : item.IsO365PitchContinued;
            item.TrackingEvt.Properties.All["Is_O365_PitchDontShow"] = string.IsNullOrEmpty(item.IsO365PitchDontShow) ? Resource.NotApplicable : item.IsO365PitchDontShow;
            // With no user id, a new GUID is generated on every call, so such events do not share
            // a distinct id.
            item.TrackingEvt.Properties.DistinctId = (string.IsNullOrEmpty(Configuration.Instance.UserId)) ? Guid.NewGuid().ToString() : Configuration.Instance.UserId;
            // The EventId field is reported under the UserAction key.
            item.TrackingEvt.Properties.All["UserAction"] = string.IsNullOrEmpty(item.EventId) ? Resource.NotApplicable : item.EventId;
            item.TrackingEvt.Properties.All["Is_Delegated"] = string.IsNullOrEmpty(item.IsDelegated) ? Resource.NotApplicable : item.IsDelegated;
            // Launcher detection runs only for these two event names; "bjnb" is checked before
            // "ralsatix", and when neither path is found the value is "Browser".
            if(item.EventName == "JoinMeeting" || item.EventName == "StartMyMeeting")
            {
                meetingLaunchedBy = ((!String.IsNullOrEmpty(Utility.GetLauncherPath("bjnb"))) ? "Blue" : (!String.IsNullOrEmpty(Utility.GetLauncherPath("ralsatix")) ? "Carmel" : "Browser"));
            }
            else
            {
                meetingLaunchedBy = Resource.NotApplicable;
            }
            // The key is written for every event, so it is present even when detection did not
            // run.
            item.TrackingEvt.Properties.All["MeetingLaunchedByApp"] = meetingLaunchedBy;
            item.TrackingEvt.Properties.All["ErrorIn"] = string.IsNullOrEmpty(item.ErrorInfo) ? Resource.NotApplicable : item.ErrorInfo;
        }
    }
}
