/*
 * Wraps one Outlook Inspector and, when its current item is an AppointmentItem, an
 * OutlookAppointmentContainer built from it, re-raising that container's UpdateRibbon and
 * ShowMessage through the base class events. On activation it records itself and the appointment's
 * folder as the active item and folder, and for matching Companies values it reformats the body.
 * On close it raises CloseItem and then settles the model appointment's ids. Unsaved drafts are
 * deleted, a lone passcode toggle is pushed, a sent meeting's body is rebuilt, and stale ids are
 * deleted. It then resets the model flags, disconnects events, releases the COM objects and forces
 * garbage collection.
 */
using System;
using CoreNew;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Infrastructure;
using Infrastructure.Enums;
using OutlookClient.Extension;
using MessagingService.Enum;

namespace OutlookClient.Wrappers
{
    public partial class OutlookInspectorContainer : OutlookItemBase
    {
        /// <summary>
        /// Static, so one logger is shared by every wrapper instance.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// User property name that is overwritten with an empty string on close once a draft's ids
        /// have been deleted.
        /// </summary>
        private const string RALSATIXIdKey = "RALSATIX Mid";
        public Inspector Inspector { get; private set; }
        public OutlookAppointmentContainer Appointment { get; private set; }
        /// <summary>
        /// Both company fields are checked with Contains, so any Companies value that holds the
        /// text as a substring matches.
        /// </summary>
        private string RALSATIX_TestCompany = "RALSATIX MEET TEST";
        private string RALSATIX_Company = "SeldaNix";
        /// <summary>
        /// With a null inspector both properties stay null and nothing is connected; with a
        /// non-appointment item only Inspector is set and ConnectEvents is not called.
        /// </summary>
        public OutlookInspectorContainer(Inspector inspector, IMeetingBehavior meetingMedium)
        {
            if (inspector != null)
            {
                Logger.Info("Valid inspector found");
                Inspector = inspector;
                var currentItem = Inspector.CurrentItem as AppointmentItem;
                if (currentItem != null)
                {
                    Appointment = new OutlookAppointmentContainer(currentItem, meetingMedium);
                    // Both handlers forward straight to the base class, so subscribers of this
                    // wrapper see the container's events.
                    Appointment.UpdateRibbon += Appointment_UpdateRibbon;
                    Appointment.ShowMessage += Appointment_ShowMessage;
                    ConnectEvents();
                    Logger.Info("Inspector connect event is complete");
                }
                Logger.Info("Inspector wrapper created successfully");
            }
            else
            {
                Logger.Error("Inspector outlook object is found null");
            }
        }

        /// <summary>
        /// Returns false when no one has subscribed to ShowMessage, since the base returns false in
        /// that case.
        /// </summary>
        private bool Appointment_ShowMessage(SeldaNixDataType type)
        {
            return base.OnShowMessage(type);
        }

        /// <summary>
        /// The original sender is dropped; the base re-raises with this wrapper as sender and fresh
        /// EventArgs.
        /// </summary>
        void Appointment_UpdateRibbon(object sender, EventArgs e)
        {
            base.OnUpdateRibbon();
        }

        private void Inspector_Activate()
        {
            try
            {
                // Set before any appointment check, so even an inspector without an appointment
                // becomes the active item.
                OutlookActiveItems.ActiveItem = this;
                if (Appointment != null)
                {
                    // A blank Companies value skips formatting but still lets the folder lookup
                    // below run.
                    if (Appointment.Item != null && !string.IsNullOrWhiteSpace(Appointment.Item.Companies))
                    {
                        //Format body content only if company name is RALSATIX MEET TEST or SeldaNix
                        if (Appointment.Item.Companies.Contains(RALSATIX_TestCompany) || Appointment.Item.Companies.Contains(RALSATIX_Company))
                        {
                            // The test company gets its headers styled, and only it has
                            // the old bookmark tags stripped below.
                            bool updateHeader = Appointment.Item.Companies.Contains(RALSATIX_TestCompany);
                            // updateHeader is true only for the test company, so the other company
                            // gets body formatting without styled headers.
                            Inspector.FormatContent(Appointment.SeldaNixAppointment.ShowSingleInviteToHost, updateHeader);

                            if (Appointment.Item.Companies.Contains(RALSATIX_TestCompany))
                            {
                                Inspector.DeletePrevBookMarkTags();
                            }
                        }
                    }
                    var item = Appointment.Item;
                    if (item != null)
                    {
                        Folder currentFolder = null;
                        // In the Outlook object model an occurrence or exception's Parent is the
                        // series master AppointmentItem, so its folder is found two Parent levels
                        // up; a master or single item reaches it in one.
                        if (item.IsRecurring)
                        {
                            if (item.RecurrenceState != OlRecurrenceState.olApptMaster)
                            {
                                var parentAppointment = item.Parent as AppointmentItem;
                                if (parentAppointment != null)
                                {
                                    currentFolder = parentAppointment.Parent as Folder;
                                }
                            }
                            else
                            {
                                currentFolder = item.Parent as Folder;
                            }
                        }
                        else
                        {
                            currentFolder = item.Parent as Folder;
                        }

                        // If no folder resolves, the previously recorded ActiveFolder is kept.
                        if (currentFolder != null)
                        {
                            OutlookActiveItems.ActiveFolder = currentFolder;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed so a failed activation does not reach
                // Outlook.
                Logger.Error("Error while activating inspector", ex);
            }
        }

        private void Inspector_Close()
        {
            AppointmentItem aptOutlook = null;
            try
            {
                // CloseItem subscribers run before any appointment cleanup.
                base.OnClose();
                aptOutlook = Appointment.Item;
                if (aptOutlook == null)
                {
                    // Returning here still runs finally, so the Inspector is released even without
                    // an item.
                    this.DisconnectEvents();
                    return;
                }
                var ap = Appointment.SeldaNixAppointment;
                ////appointment is draft when it is marked new and when Formregion is not load ed
                /////because of any reason so we need to delete appointment with the id in the model appointment
                if (aptOutlook != null && ap != null 
                    && aptOutlook.MeetingStatus == OlMeetingStatus.olMeeting)
                {
                    // An unsaved draft has its model meeting deleted. For example, with Id "B" and
                    // PreviousId "A", B is deleted, then A, then Id is cleared.
                    if (!aptOutlook.Saved)
                    {
                        if (ap.IsDraft)
                        {
                            Logger.Info("MEETING ID BEING DELETED  IS => " + ap.Id);
                            this.Appointment.DeleteAppointment(ap);

                            //There are scenarios when we get two ids and i am deleting that as well
                            if (!string.IsNullOrEmpty(ap.PreviousId) && ap.Id != ap.PreviousId)
                            {
                                this.Appointment.DeleteAppointment(new Infrastructure.Model.Appointment(){IsDelegatedAppointment = ap.IsDelegatedAppointment, Id = ap.PreviousId});
                            }
                            ap.Id = null;
                            // Overwrites the stored id property with an empty string.
                            aptOutlook.AddUserProperty(RALSATIXIdKey, string.Empty);
                        }
                    }
                    else
                    { 
                        ////very rare case when we are not changing anything except passcode toggle and meeting is saved we must update the body.
                        if (ap.IsPassCodeModified != null && !ap.IsModelAppointmentSaved && !ap.IsSend)
                        {
                            Logger.Info("Updating the meeting as the passcode has been changed");
                            // Updates only when the toggle differs from the stored option. For
                            // example, with the option false and the toggle true, the option
                            // becomes true and UpdateAppointment runs once.
                            if (ap.Options.AddAttendeePasscode != ap.IsPassCodeModified.Value)
                            {
                                ap.Options.AddAttendeePasscode = ap.IsPassCodeModified.Value;
                                //its a mere passcode change so update                                    
                                this.Appointment.UpdateAppointment(ap);
                            }
                        }
                    }
                    // Runs whether or not the item was saved; the flags are cleared first so a
                    // later close does not rebuild the body again.
                    if(ap.IsSend)
                    {
                        ap.IsSend = false;
                        ap.IsDraft = false;
                        if(!ap.ShowSingleInviteToHost)
                        {
                            aptOutlook.Body = Outlook.GetHeader(true, false) + ap.ModeratorContent;
                            // Decodes the current RTF bytes to text with Encoding.Default,
                            // prepends ap.Body, and re-encodes with the same encoding.
                            aptOutlook.RTFBody = Encoding.Default.GetBytes(ap.Body + System.Text.Encoding.Default.GetString(aptOutlook.RTFBody));
                            var updateHeader = true;/*makes FormatContent style the headers*/
                            Inspector.FormatContent(ap.ShowSingleInviteToHost, updateHeader);
                        }                        
                        // Saved even when the single-invite flag skips the body rewrite, so the
                        // flag reset above is persisted with the item.
                        aptOutlook.Save();
                    }
                    // Deletes whichever id is not being kept. With Id "B" and PreviousId "A", "A"
                    // is deleted when the model was saved and "B" when it was not; a differing
                    // NewId is always deleted.
                    if (ap.IsMeetingChanged)
                    {
                        if (!string.IsNullOrEmpty(ap.NewId) && ap.Id != ap.NewId)
                        {
                            Logger.Info("MEETING ID BEING DELETED  IS (2) => " + ap.NewId);
                            this.Appointment.DeleteAppointment(new Infrastructure.Model.Appointment(){IsDelegatedAppointment = ap.IsDelegatedAppointment, Id = ap.NewId});
                        }
                        //There are scenarios when we get two ids and i am deleting that as well
                        if (!string.IsNullOrEmpty(ap.PreviousId) && ap.Id != ap.PreviousId)
                        {
                            
                            if (ap.IsModelAppointmentSaved)
                            {
                                Logger.Info("MEETING ID BEING DELETED  IS (3) => " + ap.PreviousId);
                                this.Appointment.DeleteAppointment(new Infrastructure.Model.Appointment(){IsDelegatedAppointment = ap.IsDelegatedAppointment, Id = ap.PreviousId});
                            }
                            else if (!string.IsNullOrEmpty(ap.Id) && !ap.IsModelAppointmentSaved)
                            {
                                Logger.Info("MEETING ID BEING DELETED  IS (4) => " + ap.Id);
                                this.Appointment.DeleteAppointment(new Infrastructure.Model.Appointment(){IsDelegatedAppointment = ap.IsDelegatedAppointment, Id = ap.Id});
                            }
                            
                        }
                    }
                }
                //anyways disconnect what is connected and reset the bit or value 
                if (ap != null)
                {
                    // Reset for every appointment, not just meetings, so the next close starts
                    // from clean flags.
                    ap.IsMeetingChanged = false;
                    ap.NewId = string.Empty;
                    ap.IsModelAppointmentSaved = false;
                    ap.IsPassCodeModified = null;
                }

                this.Appointment.DisconnectEvents();
                this.DisconnectEvents();
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed; the finally block still releases COM objects.
                Logger.Error(Resource.LogExcAppointmentClose, ex);
            }
            finally
            {
                if (aptOutlook != null)
                {
                    // FinalReleaseComObject drops the runtime wrapper's reference count to zero,
                    // after which that wrapper cannot be used again, so nothing may touch the item
                    // after close.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(aptOutlook);
                }
                if (this.Inspector != null)
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(Inspector);                    
                }

                this.Inspector = null;
                aptOutlook = null;
               // Collect, run pending finalizers that release further COM references, then collect
               // what those finalizers freed.
               GC.Collect();
               GC.WaitForPendingFinalizers();
               GC.Collect();
            }            
        }
        /// <summary>
        /// Returns Success when no DeleteMeeting handler is attached, as the base does.
        /// </summary>
        private OperationResult Appointment_OnDeleteMeeting(Infrastructure.Model.Appointment ap)
        {
            return OnDeleteMeeting(ap);
        }
        /// <summary>
        /// Returns Success when no UpdateMeeting handler is attached, as the base does.
        /// </summary>
        private OperationResult Appointment_OnUpdateMeeting(Infrastructure.Model.Appointment ap)
        {
            return OnUpdateMeeting(ap);
        }
    }
}
