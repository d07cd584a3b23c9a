/*
 * Calendar is the Outlook calendar client: its constructor records the version, client type and
 * meeting behavior, and starts an Outlook Application COM instance. The static
 * GetSelectedStartAndEndTimes reads the time range selected in an explorer's calendar view. If the
 * view is not a calendar view, it falls back to the current time plus one hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Infrastructure.Model;
using MixPanelEventProcessor;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using OutlookClient;
using OutlookClient.Extension;
using Mixpanel;
using Utils;
using CoreNew;


namespace OutlookClient.CalendarActions
{
    class Calendar : Client
    {
        #region data
        private List<Object> _comobject;
        private List<AppointmentItem> oAppointments = null;
        private List<Appointment> Appointments = null;
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        private Microsoft.Office.Interop.Outlook.Application outlookApp = null;
        #endregion
        /// <summary>
        /// Each construction creates its own Outlook Application COM object and empty appointment
        /// lists.
        /// </summary>
        public Calendar(string version, IMeetingBehavior meetingbehavior)
        {
            Version = version;
            Type = ClientType.OutlookCalendar;
            MeetingMedium = meetingbehavior;
            oAppointments = new List<AppointmentItem>();
            Appointments = new List<Appointment>();
            outlookApp = new Microsoft.Office.Interop.Outlook.Application();

            _comobject = new List<object>();
        }

        /// <summary>
        /// Get Start and End Time of click/selected cell
        /// </summary>
        /// <param name="explorer">Explorer</param>
        /// <param name="startTime">Start time of selected cell</param>
        /// <param name="endTime">End time of selected cell</param>
        /// <returns>true|false</returns>
        public static bool GetSelectedStartAndEndTimes(Explorer explorer, out DateTime startTime, out DateTime endTime)
        {
            bool result = true;
            // Defaults used when the current view is not a CalendarView.
            startTime = DateTime.Now;
            endTime = startTime.AddMinutes(60); //add an hour to the start time to calculate end time
            try
            {
                CalendarView calView = explorer.CurrentView as CalendarView;
                if (calView != null)
                {
                    startTime = calView.SelectedStartTime;
                    endTime = calView.SelectedEndTime;
                    Logger.Info(string.Format(Resource.LogGetSelectedStartAndEndTimes, startTime, endTime));
                    // A selection exactly 24 hours long (a whole day) or any month-view selection
                    // is replaced by a 30-minute slot on the selected date. For example, a
                    // selection from 00:00 to 00:00 the next day keeps that date, and the time of
                    // day comes from Utility.RoundUpHour applied to now with a 30-minute span.
                    if (endTime == startTime.AddHours(24) || calView.CalendarViewMode == OlCalendarViewMode.olCalendarViewMonth)
                    {
                        //Outlook calendar doesn't adapt time from right pane, user clicked on outlook icon directly
                        //Use the current time and suggest next timeslot
                        var currentTime = Utility.RoundUpHour(DateTime.Now, TimeSpan.FromMinutes(30));
                        // Only the date is taken from the selection; milliseconds are dropped.
                        startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
                        endTime = startTime.AddMinutes(30);
                    }

                    calView = null;
                }
                else
                {
                    endTime = startTime.AddMinutes(60);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(Resource.LogExcGetSelectedStartTime, ex);
                // The out values keep whatever was assigned before the failure.
                result = false;
            }
            return result;
        }

        public override void Quit()
        {

        }
    }
}
