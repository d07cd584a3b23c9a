using Infrastructure.Enums;
using Infrastructure.Model;
using MessagingService.Enum;
using System;

namespace OutlookClient.Wrappers
{
    /// <summary>
    /// Base for the item wrappers; it raises events to a controller, and each instance gets a
    /// distinct Guid for identification.
    /// </summary>
    public abstract class OutlookItemBase
    {
        #region "Delegates/Events"

        /// <summary>
        /// Delegate for sending reference of meeting when DeleteMeeting() is called
        /// </summary>
        /// <param name="ap">Appointment</param>
        /// <returns>OperationResult</returns>
        public delegate OperationResult DeleteMeetingHandler(Appointment ap);


        /// <summary>
        /// Delegate for sending reference of meeting when ShowMessage() is called
        /// </summary>
        /// <returns>result of the handler</returns>
        public delegate bool ShowMessageHandler(SeldaNixDataType type);

        /// <summary>
        /// Delegate for sending reference of meeting when UpdateMeeting() is called
        /// </summary>
        /// <param name="ap">Appointment</param>
        /// <returns>OperationResult</returns>
        public delegate OperationResult UpdateMeetingHandler(Appointment ap);



        /// <summary>
        /// Event for ribbon updates
        /// </summary>
        public event EventHandler UpdateRibbon;

        /// <summary>
        /// Event for controller to do close related actions
        /// </summary>
        public event EventHandler CloseItem;

        /// <summary>
        /// Event to show entity specific messages to user
        /// </summary>
        public event ShowMessageHandler ShowMessage;

        /// <summary>
        /// Update and delete requests are passed on to whichever controller subscribed.
        /// </summary>
        public event UpdateMeetingHandler UpdateMeeting;
        public event DeleteMeetingHandler DeleteMeeting;

        #endregion

        public OutlookItemBase()
        {
            Id = Guid.NewGuid();
        }
        protected void OnUpdateRibbon()
        {
            // Raising does nothing when there are no subscribers.
            if (UpdateRibbon != null)
                UpdateRibbon(this, new EventArgs());
        }
        protected void OnClose()
        {
            if (CloseItem != null)
                CloseItem(this, new EventArgs());
        }
        protected bool OnShowMessage(SeldaNixDataType type)
        {
            if (ShowMessage != null)
            {
                return ShowMessage(type);
            }
            // Without a subscriber the result is false, so callers treat it as not handled.
            return false;
        }

        protected OperationResult OnUpdateMeeting(Appointment ap)
        {
            if (UpdateMeeting != null)
                return UpdateMeeting(ap);
            // With no subscriber, update and delete report Success, so callers cannot tell an
            // unhandled request from a handled one.
            return OperationResult.Success;
        }

        protected OperationResult OnDeleteMeeting(Appointment ap)
        {
            if (DeleteMeeting != null)
                return DeleteMeeting(ap);
            return OperationResult.Success;
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// Implementations attach to and detach from the host's events; a disconnect is expected on
        /// close to match each connect.
        /// </summary>
        public abstract void ConnectEvents();
        public abstract void DisconnectEvents();
    }
}
