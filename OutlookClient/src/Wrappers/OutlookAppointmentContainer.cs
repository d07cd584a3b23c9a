/*
 * Wraps one Outlook appointment so that saving and sending it keep a linked remote meeting in step
 * with the item. The constructor reads the meeting ID stored in a user property and builds the
 * Appointment model from the item and from the remote meeting read through meetingMedium. It then
 * attaches the Write and Send handlers. Saving an unsent meeting pushes the current subject,
 * times, zone and recurrence through UpdateAppointment. Sending also rewrites the body, trims the
 * attendee list to a limit, updates the remote meeting and adds the participant link to the
 * location, or deletes the remote meeting when the item is cancelled. A failed read or update sets
 * the event's cancel flag, and the handlers share the SeldaNixAppointment model, which stays null
 * when the item has no meeting ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using OutlookClient.Extension;
using Infrastructure.Model;
using Microsoft.Office.Interop.Outlook;
using Utils;
using static System.String;
using Exception = System.Exception;
using Infrastructure;
using Infrastructure.Enums;
using MessagingService.Enum;
using CoreNew;
using Application = System.Windows.Forms.Application;
using OutlookApp = Microsoft.Office.Interop.Outlook;


namespace OutlookClient.Wrappers
{
    /// <summary>
    /// Does the object level event handling for <see cref="AppointmentItem"/> item.
    /// </summary>
    public class OutlookAppointmentContainer: OutlookItemBase
    {
        /// <summary>
        /// One logger shared by every container instance, since the field is static.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Gets the object whose events the class is handling.
        /// </summary>
        /// <value>
        /// The appointment item.
        /// </value>
        public AppointmentItem Item { get; set; }


        /// <summary>
        /// The model that the save and send handlers fill from the item and pass to
        /// UpdateAppointment or DeleteAppointment. Its setter is public, so code outside this class
        /// can replace it between events.
        /// </summary>
        public Appointment SeldaNixAppointment { get; set; }

        /// <summary>
        /// Name of the Outlook user property holding the remote meeting ID. The constructor, the
        /// save handler and the send handler all read it again from the item rather than caching
        /// it.
        /// </summary>
        private const string RALSATIXIdKey = "RALSATIX Mid";

        /// <summary>
        /// Supplies ScheduleHandler.GetMeeting, used to read the remote meeting, and
        /// MeetingInitializer.GetUserValues, used for the per-user participant limit during send.
        /// </summary>
        private IMeetingBehavior meetingMedium;

        public OutlookAppointmentContainer(AppointmentItem item, IMeetingBehavior meetingmedium)
        {
            // Item and meetingMedium are assigned first because CreateSeldaNixAppointment reads
            // both.
            this.Item = item;
            meetingMedium = meetingmedium;
            // This runs before events are connected, so the handlers see SeldaNixAppointment
            // already built, or still null if no meeting ID was found.
            this.CreateSeldaNixAppointment();
            // Connect Item event handlers
            this.ConnectEvents();
        }

        /// <summary>
        /// Create and set a <see cref="SeldaNixAppointment"/> based on existing outlook appointment.
        /// </summary>
        private void CreateSeldaNixAppointment()
        {
            // Any exception in this block, such as a missing property, a failed time zone lookup
            // or a COM error, is only logged. The constructor still goes on to connect the events.
            try
            {
                // Get the user property to retrieve meeting ID.
                var meetingId = (string)Item.GetUserPropertyVal(RALSATIXIdKey);

                // Check whether the meeting Id retrieved using user property is empty or not; if not empty
                // fetch the meeting.
                if (!string.IsNullOrWhiteSpace(meetingId))
                {
                    // SeldaNixAppointment is only created when the item holds a meeting ID, so
                    // every later null check on it means "no linked meeting".
                    SeldaNixAppointment = new Appointment();
                    // A separate object receives the remote meeting through the ref parameter, so
                    // only Options and IsPersonal are copied from it into the model.
                    var ralsatixMeetingParams = new Appointment();
                    this.SeldaNixAppointment.Id = meetingId;

                    // The item counts as delegated whenever a shared calendar is currently active,
                    // not according to anything stored on the item itself.
                    this.SeldaNixAppointment.IsDelegatedAppointment =
                        OutlookActiveItems.GetActiveSharedCalenderInformation() != null;
                    ralsatixMeetingParams.IsDelegatedAppointment = this.SeldaNixAppointment.IsDelegatedAppointment;

                    // Without a logged-in user and a user ID the remote read is skipped. Options
                    // and IsPersonal then keep their defaults.
                    if (Configuration.Instance.LoggedIn && !string.IsNullOrEmpty(Configuration.Instance.UserId))
                    {
                        // A result other than Success leaves Options and IsPersonal unset without
                        // any log entry; only Success copies them.
                        if (meetingMedium.ScheduleHandler.GetMeeting(this.SeldaNixAppointment.Id, ref ralsatixMeetingParams) ==
                            Infrastructure.Enums.OperationResult.Success)
                        {
                            this.SeldaNixAppointment.Options = ralsatixMeetingParams.Options;
                            this.SeldaNixAppointment.IsPersonal = ralsatixMeetingParams.IsPersonal;
                        }
                    }
                  
                    // Subject, body, location and times are taken from the item as it is when
                    // opened, so a later save or send overwrites them with current values.
                    this.SeldaNixAppointment.Body = this.Item.Body;
                    this.SeldaNixAppointment.Subject = this.Item.Subject;
                    this.SeldaNixAppointment.Location = this.Item.Location;
                    this.SeldaNixAppointment.StartTime = Item.Start.DateTimeToLong();
                    this.SeldaNixAppointment.EndTime = Item.End.DateTimeToLong();
                    // The lookup checks that the item's zone ID exists on this system and throws
                    // if it does not; the catch below then leaves SeldaNixAppointment partly
                    // filled.
                    this.SeldaNixAppointment.Timezone =
                        TimeZoneInfo.FindSystemTimeZoneById(this.Item.StartTimeZone.ID).Id;
                    // The WasSent MAPI property is read through the PropertyAccessor with the DASL
                    // name from Resource. A meeting that was never sent counts as a draft.
                    this.SeldaNixAppointment.IsDraft = !(bool)Item.PropertyAccessor.GetProperty(Resource.WasSentDASLProperty);

                    // The model copies the current global setting, so the send handler later uses
                    // this value when deciding whether to keep the participant header in the body.
                    this.SeldaNixAppointment.ShowSingleInviteToHost = Outlook.GetSingleInvite;
                    
                    // Called on every item that has a meeting ID, before the recurrence is read.
                    Item.SuppressUserPropertyPrinting();

                    this.SeldaNixAppointment.IsRecurring = Item.IsRecurring;
                    // Only the series master has a pattern to read. An occurrence or exception
                    // gets IsRecurring true but no Recurrence.
                    if (Item.IsRecurring && Item.RecurrenceState == OlRecurrenceState.olApptMaster)
                    {
                        Logger.Info("Fetching recurrence while opening Appointment");
                        var recurrence = Outlook.GetAppointmentRecurrence(this.Item.GetRecurrencePattern());
                        // A null result from GetAppointmentRecurrence leaves any earlier
                        // Recurrence in place.
                        if (recurrence != null)
                        {
                            this.SeldaNixAppointment.Recurrence = recurrence;
                        }
                    }
                }
            }
            catch
            {
                // The exception itself is not logged, only this fixed message.
                Logger.Error("OutlookAppointmentContainer:Unable to create SeldaNixAppointment");
            }
        }

        /// <summary>
        /// This function is invoked when the Outlook meeting is saved.
        /// </summary>
        /// <param name="cancel">Indicates whether the save operation to be cancelled</param>
        private void Appointment_save(ref bool cancel)
        {
            AppointmentItem outLookMeetingItem = null;

            try
            {

                Logger.Info("In Saving Appointment item.");

                // Without a connection the method returns without setting cancel, so Outlook saves
                // the item locally and the remote meeting is not updated.
                if (!InternetConnectivity.CheckConnection())
                {
                    Logger.Error(InternetConnectivity.IsInternetAvailable() ? Resource.DomainNotReachable : Resource.NetworkError);
                    return;
                }

                // Items without a linked meeting are saved with no remote work.
                if (this.SeldaNixAppointment != null)
                {
                    // This flag is set for every save of a linked item, even when the item is not
                    // a meeting or was already sent.
                    this.SeldaNixAppointment.IsModelAppointmentSaved = true;
                    outLookMeetingItem = this.Item;
                    // Only items with meeting status olMeeting are pushed. Plain appointments,
                    // received meetings and cancelled meetings are skipped.
                    if (outLookMeetingItem != null && outLookMeetingItem.MeetingStatus == OlMeetingStatus.olMeeting)
                    {
                        var meetingId = (string)outLookMeetingItem.GetUserPropertyVal(RALSATIXIdKey);
                        // The cast assumes the property is present. If reading it throws, the
                        // general catch below cancels the save.
                        var isSentMeeting = (bool)outLookMeetingItem.PropertyAccessor.GetProperty(Resource.WasSentDASLProperty);

                        // Check whether the meeting Id retrieved using user property is empty or not; if not empty
                        // update the meeting.
                        if (!string.IsNullOrWhiteSpace(meetingId))
                        {
                            // A sent meeting was already pushed by the send handler, so its saves
                            // are not sent again.
                            if (isSentMeeting)
                            {
                                Logger.Info("PUT Call already performed for sent meeting. Not updated during save.");
                            }
                            else
                            {
                                // FindSystemTimeZoneById throws when the item's zone ID is unknown
                                // on this system, and the general catch then cancels the save.
                                var timezone = TimeZoneInfo.FindSystemTimeZoneById(outLookMeetingItem.StartTimeZone.ID);
                                this.SeldaNixAppointment.Timezone = timezone.Id;
                                this.SeldaNixAppointment.Subject = outLookMeetingItem.Subject;
                                // Times are taken in the item's own start and end zones, paired
                                // with the start zone ID stored in Timezone.
                                this.SeldaNixAppointment.StartTime = outLookMeetingItem.StartInStartTimeZone.DateTimeToLong();
                                this.SeldaNixAppointment.EndTime = outLookMeetingItem.EndInEndTimeZone.DateTimeToLong();
                                this.SeldaNixAppointment.IsRecurring = outLookMeetingItem.IsRecurring;

                                if (this.SeldaNixAppointment.IsRecurring && outLookMeetingItem.RecurrenceState == OlRecurrenceState.olApptMaster)
                                {
                                    Logger.Info("Saving Draft Appointment item with recurrence");
                                    var recurrence = Outlook.GetAppointmentRecurrence(outLookMeetingItem.GetRecurrencePattern());
                                    if (recurrence != null)
                                    {
                                        this.SeldaNixAppointment.Recurrence = recurrence;
                                    }
                                }

                                // IsPersonal is read again only for delegated items that are not
                                // already known to be personal. Once a meeting is found personal,
                                // later saves skip this remote read.
                                if (this.SeldaNixAppointment.IsDelegatedAppointment &&
                                    !this.SeldaNixAppointment.IsPersonal)
                                {
                                    var ralsatixMeetingParams = new Appointment();
                                    ralsatixMeetingParams.IsDelegatedAppointment =
                                        this.SeldaNixAppointment.IsDelegatedAppointment;
                                    var result = meetingMedium.ScheduleHandler.GetMeeting(this.SeldaNixAppointment.Id, ref ralsatixMeetingParams);

                                    // Unauthorized cancels the save and shows a message, Error and
                                    // Failure cancel it silently, and any other result falls
                                    // through to the update.
                                    switch (result)
                                    {
                                        case OperationResult.Success:
                                            this.SeldaNixAppointment.IsPersonal = ralsatixMeetingParams.IsPersonal;
                                            break;
                                        case OperationResult.Unauthorized:
                                            cancel = true;
                                            using (var owner = new Form())
                                                MessageBox.Show(owner, Resource.NotAuthorizedUser, "SeldaNix",
                                                   MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            return;
                                        case OperationResult.Error:
                                        case OperationResult.Failure:
                                            cancel = true;
                                            return;
                                    }
                                }

                                // The save is not cancelled by the result of the update. Success
                                // and Error are logged, and any other result is not.
                                var updatemeeting = UpdateAppointment(this.SeldaNixAppointment);

                                if (updatemeeting == Infrastructure.Enums.OperationResult.Success)
                                {
                                    Logger.Info($"Meeting updated during save successfully!\nSubject = { outLookMeetingItem.Subject }\nMeetingId = {this.SeldaNixAppointment.MeetingId}" +
                                                $"\nOn Delegator's Calendar = { (this.SeldaNixAppointment.IsDelegatedAppointment ? "Yes" : "No")}");
                                }
                                else if (updatemeeting == Infrastructure.Enums.OperationResult.Error)
                                {
                                    Logger.Error(
                                        $"Error occurred during save of meeting!\n Subject = { outLookMeetingItem.Subject }\nMeetingId = { this.SeldaNixAppointment.MeetingId}");
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // e.Response is null when no response arrived, and the as cast gives null for a
                // response that is not HTTP. In both cases only the cancel below applies.
                var response = e.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Logger.Error(Resource.InternalServerError);
                }
                // Every web failure cancels the save, whether or not it was a server error.
                cancel = true;
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred during writing event =>" + e);
                Logger.Error(Resource.LogExcSaveAppointment, e);
                cancel = true;
            }
        }

        /// <summary>
        /// Gets called when user clicks on send button of outlook. It updates the meeting,
        /// or deletes it when the appointment is cancelled.
        /// </summary>
        /// <param name="Cancel">Indicates whether the send operation is to be cancelled</param>
        private void Appointment_send(ref bool Cancel)
        {
            AppointmentItem apptItem = null;
            Appointment ralsatixAppointment = null;
            try
            {
                Logger.Info("Sending Appointment item.");
                apptItem = this.Item;
                // The meeting ID is read before any check, and the null and empty tests on it also
                // gate the connectivity check.
                var meetingId = (string)apptItem.GetUserPropertyVal(RALSATIXIdKey);
                if (apptItem != null && !IsNullOrEmpty(meetingId))
                {
                    // The connection is checked only for items that carry a meeting ID. The user
                    // sees the message and the send is cancelled.
                    if (!InternetConnectivity.CheckConnection())
                    {
                        using (var owner = new Form())
                            MessageBox.Show(owner,
                                InternetConnectivity.IsInternetAvailable() ?
                                    Resource.DomainNotReachable :
                                    Resource.NetworkError, "SeldaNix", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        Logger.Error(InternetConnectivity.IsInternetAvailable()
                            ? Resource.DomainNotReachable
                            : Resource.NetworkError);
                        Cancel = true;
                        return;
                    }
                }
                
                ralsatixAppointment = this.SeldaNixAppointment;
                // With no model appointment the send is blocked only for items that have a
                // meeting ID; a plain appointment goes ahead.
                if(ralsatixAppointment == null)
                {
                    Logger.Info("Model Appointment not found while sending");
                    Cancel = !IsNullOrEmpty(meetingId);
                    return;
                }

                // A model without an ID, or an item whose property is now empty, lets the send go
                // ahead with no remote update.
                if (IsNullOrWhiteSpace(ralsatixAppointment.Id) || IsNullOrEmpty(meetingId))
                {
                    Logger.Info("Model Appointment ID was not found while sending");
                    return;
                }
                // A cancelled single occurrence or exception is handled here and does not reach
                // the whole-item cancel branch below.
                if (apptItem.IsRecurring)
                {
                    if (apptItem.RecurrenceState == OlRecurrenceState.olApptOccurrence ||
                        apptItem.RecurrenceState == OlRecurrenceState.olApptException)
                    {
                        if (apptItem.MeetingStatus == OlMeetingStatus.olMeetingCanceled)
                        {
                            // The single-invite content is trimmed from the body and the location
                            // cleared, so the cancellation notice carries no join details. The
                            // rewritten body is stored as bytes produced by Encoding.Default.
                            var modifiedBody = apptItem.TrimSingleInviteContent();
                            apptItem.RTFBody = Encoding.Default.GetBytes(modifiedBody);
                            var loc = apptItem.Location;
                            apptItem.Location = string.Empty;
                            // The remote delete runs only when the occurrence differs from its
                            // parent. Either way the method returns without setting Cancel, so the
                            // cancellation is sent.
                            if (!apptItem.IsApptSameAsParent())
                            {
                                Logger.Info("Delete call was made while cancel operation on single occurence of a series");
                                DeleteAppointment(ralsatixAppointment);
                            }
                            return;
                        }
                    }
                }

                // ralsatixAppointment was null-checked above, so only IsValidForCancel decides this
                // branch.
                if (apptItem.IsValidForCancel() && ralsatixAppointment != null)
                {
                    // The remote meeting is deleted before the body and location are cleared. The
                    // result of DeleteAppointment is ignored and the cancellation is still sent.
                    Logger.Info("Delete call was made By cancel operation");
                    DeleteAppointment(ralsatixAppointment);
                    var modifiedBody = apptItem.TrimSingleInviteContent();
                    apptItem.RTFBody = Encoding.Default.GetBytes(modifiedBody);
                    var loc = apptItem.Location;
                    apptItem.Location = string.Empty;

                    return;
                }

                if (apptItem != null && ralsatixAppointment != null)
                {
                    ralsatixAppointment.Subject = apptItem.Subject;
                    ralsatixAppointment.Body = apptItem.Body;

                    // The trimmed body goes to the remote model. The copy in appointmentSendData
                    // is what is finally written back to the item, and only after a successful
                    // update.
                    string modifiedBody = apptItem.TrimContent(false, false);
                    Outlook.TrackDelimiterTampering(apptItem, "Before_Send");
                    ralsatixAppointment.Body = modifiedBody;
                    string hostInvite = "***PARTICIPANT INFORMATION***";
                    // The marker is only looked for. If the body does not contain it, the body is
                    // sent unchanged.
                    var hostIndex = modifiedBody.IndexOf(hostInvite);
                    var appointmentSendData = modifiedBody;
                    if (hostIndex >= 0)
                    {
                        if (!ralsatixAppointment.ShowSingleInviteToHost)
                        {
                            // Remove deletes only the first occurrence of the marker, found by
                            // IndexOf.
                            appointmentSendData = appointmentSendData.Remove(hostIndex, hostInvite.Length);
                        }
                        else
                        {
                            // Replace swaps every occurrence of the marker for the header built by
                            // Outlook.GetHeader.
                            appointmentSendData = appointmentSendData.Replace(hostInvite, Outlook.GetHeader(true, ralsatixAppointment.ShowSingleInviteToHost));
                        }
                    }

                    ralsatixAppointment.IsRecurring = apptItem.IsRecurring;
                    if (apptItem.IsRecurring && apptItem.RecurrenceState == OlRecurrenceState.olApptMaster)
                    {
                        Logger.Info("Sending Appointment item with recurrence");
                        var outlookRecurrence = apptItem.GetRecurrencePattern();

                        // Yearly patterns of either kind cancel the send with a message before any
                        // remote call is made.
                        if (outlookRecurrence.RecurrenceType == OlRecurrenceType.olRecursYearly ||
                            outlookRecurrence.RecurrenceType == OlRecurrenceType.olRecursYearNth)
                        {
                            Cancel = true;
                            using (var owner = new Form())
                                MessageBox.Show(owner, Resource.YearlyRecurrenceNotSupported, "SeldaNix",
                                   MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }

                        var recurrence = Outlook.GetAppointmentRecurrence(outlookRecurrence);
                        if (recurrence != null)
                        {
                            ralsatixAppointment.Recurrence = recurrence;
                        }
                    }

                    var ralsatixMeetingParams = new Appointment();
                    ralsatixMeetingParams.IsDelegatedAppointment = ralsatixAppointment.IsDelegatedAppointment;
                    // The remote meeting is read again to refresh Options and IsPersonal.
                    // Unauthorized, Error and Failure cancel the send the same way the save
                    // handler does.
                    var result = meetingMedium.ScheduleHandler.GetMeeting(ralsatixAppointment.Id, ref ralsatixMeetingParams);

                    switch (result)
                    {
                        case OperationResult.Success:
                            ralsatixAppointment.Options = ralsatixMeetingParams.Options;
                            ralsatixAppointment.IsPersonal = ralsatixMeetingParams.IsPersonal;
                            break;
                        case OperationResult.Unauthorized:
                            Cancel = true;
                            using (var owner = new Form())
                                MessageBox.Show(owner, Resource.NotAuthorizedUser, "SeldaNix",
                                   MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        case OperationResult.Error:
                        case OperationResult.Failure:
                            Cancel = true;
                            return;
                    }

                    // The default cap when the user is not logged in or has no entry in the user
                    // details.
                    int limit = 100;
                    string[] allAttendees = apptItem.GetAttendees();
                    Logger.Info("List of attendees found");

                    // With more than 25 attendees the warning is shown unless the user turned it
                    // off. When the warning is off, ignoreSilentMute stays false and the options
                    // are not changed.
                    if (allAttendees.Length > 25)
                    {
                        var ignoreSilentMute = false;
                        if (!Configuration.Instance.DontShow_Warning_LargeMeeting)
                        {
                            ignoreSilentMute = OnShowMessage(SeldaNixDataType.NonModalViewLargeMeetingWarning);
                        }
                        if (ignoreSilentMute)
                        {
                            // GetMeeting may leave Options null, so it is created before the
                            // silent entry and mute flags are set on it.
                            if (ralsatixAppointment.Options == null)
                            {
                                ralsatixAppointment.Options = new AppointmentOptions();
                            }
                            ralsatixAppointment.Options.SilentEntry = true;
                            ralsatixAppointment.Options.MuteOnEntry = true;
                        }
                    }

                    if (Configuration.Instance.LoggedIn && !string.IsNullOrEmpty(Configuration.Instance.UserId))
                    {
                        var seldanixUserDetails = meetingMedium.MeetingInitializer.GetUserValues();
                        // The per-user hard limit replaces the default only when the current user
                        // ID has an entry. The result is also stored in the global configuration.
                        limit = seldanixUserDetails.ContainsKey(Configuration.Instance.UserId) 
                            ? seldanixUserDetails[Configuration.Instance.UserId].MaxParticipantsHardLimit : 100;
                        Configuration.Instance.maxParticipantsHardLimit = limit;

                        Logger.Info("Total number of attendees added = " + allAttendees.Length);
                        Logger.Info("Total number of attendees allowed = " + Math.Min(allAttendees.Length, limit));

                        // The over-limit message is only informational. The send goes on with the
                        // list cut down below.
                        if (seldanixUserDetails.ContainsKey(Configuration.Instance.UserId) && allAttendees.Length > limit
                            && !Configuration.Instance.DontShow_MaxLimit_LargeMeeting)
                        {
                            OnShowMessage(SeldaNixDataType.NonModalViewMaxLimitLargeMeeting);
                        }
                    }
                    // A limit above 100 still caps the list at 100, while a limit of 100 or less
                    // is used as it is. For example, limit 300 with 150 attendees takes 100, and
                    // limit 50 with 80 attendees takes 50. Take returns all of them when there are
                    // fewer.
                    int outLookAttendeesLimit = (limit > 100) ? (allAttendees.Length > 100 ? 100 : allAttendees.Length) : limit;
                    allAttendees = allAttendees.Take(outLookAttendeesLimit).ToArray();
                    ralsatixAppointment.Attendees = allAttendees;

                    // Times are read in the item's own start and end zones, and Timezone uses the
                    // start zone ID, as in the save handler.
                    ralsatixAppointment.StartTime = apptItem.StartInStartTimeZone.DateTimeToLong();
                    ralsatixAppointment.EndTime = apptItem.EndInEndTimeZone.DateTimeToLong();
                    var timezone = TimeZoneInfo.FindSystemTimeZoneById(apptItem.StartTimeZone.ID);
                    ralsatixAppointment.Timezone = timezone.Id;
                    // A failed update cancels the send, as a failed read above does, so the
                    // invite does not go out while the remote meeting stays as it was.
                    if (UpdateAppointment(ralsatixAppointment) != OperationResult.Success)
                    {
                        Cancel = true;
                        return;
                    }

                    // The body with the marker removed or replaced is written only after the
                    // remote update succeeded.
                    apptItem.RTFBody = Encoding.Default.GetBytes(appointmentSendData);

                    // The participant link is added only when the location does not already hold
                    // such a URL and the client setting does not allow removing it. For example, "
                    // Room 4 " becomes "Room 4" followed by a space and the link.
                    if (!apptItem.Location.ContainsBJNurl() && !CoreNew.Client.AllowLocationUrlRemove)
                    {
                        if (IsNullOrWhiteSpace(apptItem.Location))
                        {
                            apptItem.Location = ralsatixAppointment.ParticipantLink.Url;
                        }
                        else
                        {
                            apptItem.Location = apptItem.Location.Trim() + " " + ralsatixAppointment.ParticipantLink.Url;
                        }
                    }

                    // These flags change only the model. The item's WasSent property is set by
                    // Outlook, and the save handler reads it to skip later updates.
                    ralsatixAppointment.IsSend = true;
                    ralsatixAppointment.IsDraft = false;
                    Logger.Info("Appointment sent successfully.");
                    Logger.Info($"Numeric Meeting Id of Sent meeting : {ralsatixAppointment.MeetingId}");
                    Logger.Info($"Subject of Sent meeting : " + ralsatixAppointment.Subject);
                    Logger.Info("On Delegator's Calendar = " + (ralsatixAppointment.IsDelegatedAppointment ? "Yes" : "No"));

                }

            }
            catch (WebException e)
            {
                Logger.Error($"An error occured while sending the appointment.", e);
                // Every web failure is reported with the server error text, whatever the status
                // code was. The send is cancelled and the ribbon refreshed.
                Outlook.HandleAppointmentSendFailure(apptItem, Resource.InternalServerError);
                Cancel = true;
                this.OnUpdateRibbon();
            }
            catch (Exception e)
            {
                Logger.Error($"An error occured while sending the appointment.", e);
                // Any other exception, including an unknown time zone ID or a missing user
                // property, cancels the send with the not-updated message.
                Outlook.HandleAppointmentSendFailure(apptItem, Resource.MeetingNotUpdated);
                Cancel = true;
                this.OnUpdateRibbon();
            }
        }

        /// <summary>
        /// Attaches the write and send handlers to the item. AddMeeting connects again once a
        /// meeting is attached, so the handlers are detached first and each runs once.
        /// </summary>
        public override void ConnectEvents()
        {
            // Both handlers are detached before they are attached, so calling this again never
            // leaves a handler attached twice.
            this.DetachItemEvents();
            ((ItemEvents_10_Event)this.Item).Write += Appointment_save;
            ((ItemEvents_10_Event)this.Item).Send += Appointment_send;
        }

        /// <summary>
        /// Detaches the handlers that ConnectEvents attached.
        /// </summary>
        public override void DisconnectEvents()
        {
            // Logs with the "appointment" label, then removes the same two handlers.
            Logger.Info(Format(Resource.LogDisConnectEvents, "appointment"));
            this.DetachItemEvents();
        }

        /// <summary>
        /// Detaches the write and send handlers; detaching one that is not attached does nothing.
        /// </summary>
        private void DetachItemEvents()
        {
            ((ItemEvents_10_Event)this.Item).Write -= Appointment_save;
            ((ItemEvents_10_Event)this.Item).Send -= Appointment_send;
        }

        /// <summary>
        /// Passes the model to the base class's update hook. The send handler cancels on any result
        /// other than Success, while the save handler only logs the result.
        /// </summary>
        public OperationResult UpdateAppointment(Appointment ap)
        {
            return OnUpdateMeeting(ap);
        }

        /// <summary>
        /// Passes the model to the base class's delete hook. Both callers in the send handler
        /// ignore the returned result.
        /// </summary>
        public OperationResult DeleteAppointment(Appointment ap)
        {
            return OnDeleteMeeting(ap);
        }
    }
}
