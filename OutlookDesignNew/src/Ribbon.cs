using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Infrastructure;
using Infrastructure.Enums;
using Microsoft.Office.Interop.Outlook;
using MixPanelEventProcessor;
using OutlookClient;
using Utils;
using Exception = System.Exception;

namespace OutlookDesignNew
{
    /// <summary>
    /// The add-in's ribbon: one handler per button, each handing the user's action to the Outlook
    /// client with its Mixpanel event, and the buttons' images.
    /// </summary>
    public class Ribbon
    {
        #region -- Declarations --

        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        private readonly Outlook client;
        private readonly Microsoft.Office.Interop.Outlook.Application application;

        /// <summary>
        /// Raised when the buttons are to be asked again for their state (Office's Invalidate).
        /// </summary>
        public event EventHandler Invalidated;

        #endregion -- Declarations End --

        public Ribbon(Outlook client, Microsoft.Office.Interop.Outlook.Application application)
        {
            this.client = client;
            this.application = application;
        }

        #region -- Images --

        public Bitmap SchedulingImage
        {
            get { return Resource.ribbonSchedulingImage; }
        }

        public Bitmap EditImage
        {
            get { return Resource.ribbonEditImage; }
        }

        public Bitmap ToolbarIcon
        {
            get { return Resource.ToolbarIcon; }
        }

        #endregion -- Images End --

        #region -- Button Handlers --

        /// <summary>
        /// Schedules a meeting in a new appointment; from the calendar, at the selected time.
        /// </summary>
        public void ScheduleMeeting_Click()
        {
            Run(() =>
            {
                var mixPanelObj = Outlook.CreateMixPanelEvent("ScheduleButton", "Schedule_Button");
                Explorer explorer = application.ActiveExplorer();
                bool cancelled, isNoAlias;
                bool scheduled = explorer.CurrentView is CalendarView
                    ? client.Calender_ScheduleMeeting(explorer, out cancelled, out isNoAlias, mixPanelObj)
                    : client.ScheduleMeeting(mixPanelObj, out isNoAlias);
                if (scheduled)
                    Outlook.AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            });
        }

        /// <summary>
        /// Adds a meeting to the open appointment.
        /// </summary>
        public void AddMeeting_Click()
        {
            Run(() =>
            {
                var mixPanelObj = Outlook.CreateMixPanelEvent(Resource.MPAddMeetingEvtName, Resource.MPAddMeetingEvtId);
                bool cancelled, isNoAlias;
                if (client.AddMeeting(client.ActiveAppointment, null, out cancelled, out isNoAlias, mixPanelObj))
                    Outlook.AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            });
        }

        /// <summary>
        /// Joins the meeting of the open appointment.
        /// </summary>
        public void JoinMeeting_Click()
        {
            Run(() =>
            {
                var mixPanelObj = Outlook.CreateMixPanelEvent("JoinMeeting", "Join_Meeting");
                var appointment = client.ActiveAppointment;
                if (appointment != null && client.JoinMeeting(appointment.Location, mixPanelObj))
                    Outlook.AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            });
        }

        /// <summary>
        /// Starts the user's own meeting room.
        /// </summary>
        public void StartMyMeeting_Click()
        {
            Run(() =>
            {
                var mixPanelObj = Outlook.CreateMixPanelEvent("StartMyMeeting", "Start_My_Meeting");
                if (client.MeetingMedium.LaunchHandler.LaunchMeeting("StartMyMeeting", mixPanelObj) == OperationResult.Success)
                    Outlook.AddToMixpanelQueue(mixPanelObj, mixPanelObj.EventName);
            });
        }

        /// <summary>
        /// Shows and updates the settings of the open appointment's meeting.
        /// </summary>
        public void MeetingSettings_Click()
        {
            Run(() => client.EditMeetingSettings(Outlook.CreateMixPanelEvent("CheckInMeetingSettings", "Check_In_Meeting_Settings")));
        }

        /// <summary>
        /// Shows and updates the user's default meeting settings.
        /// </summary>
        public void DefaultSettings_Click()
        {
            Run(() => client.DefaultMeetingSettings(Outlook.CreateMixPanelEvent("CheckDefaultMeetingSettings", "Check_Default_Meeting_Settings")));
        }

        public void About_Click()
        {
            Run(() => client.About(Outlook.CreateMixPanelEvent("About_Box", "AboutBox")));
        }

        /// <summary>
        /// Asks Office to query the buttons again.
        /// </summary>
        public void Invalidate()
        {
            if (Invalidated != null)
                Invalidated(this, EventArgs.Empty);
        }

        #endregion -- Button Handlers End --

        #region -- Helper Methods --

        /// <summary>
        /// Runs a button's action when the service can be reached; a server error it passes on is shown.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                if (!InternetConnectivity.CheckConnection())
                {
                    MessageBox.Show(new Form(), InternetConnectivity.IsInternetAvailable() ? Resource.DomainNotReachable : Resource.NetworkError, Resource.caption_defaultbjn, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                action();
            }
            catch (WebException e)
            {
                Logger.Error(Resource.InternalServerError, e);
                MessageBox.Show(new Form(), Resource.InternalServerError, Resource.caption_defaultbjn, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        #endregion -- Helper Methods End --
    }
}
