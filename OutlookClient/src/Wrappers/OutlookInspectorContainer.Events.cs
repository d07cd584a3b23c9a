using Microsoft.Office.Interop.Outlook;

namespace OutlookClient.Wrappers
{
    /// <summary>
    /// The event hookup of <see cref="OutlookInspectorContainer"/>.
    /// </summary>
    public partial class OutlookInspectorContainer
    {
        /// <summary>
        /// Attaches the activate and close handlers to the inspector, and forwards the appointment's
        /// update and delete requests to this container's subscribers.
        /// </summary>
        public override void ConnectEvents()
        {
            ((InspectorEvents_10_Event)this.Inspector).Activate += Inspector_Activate;
            ((InspectorEvents_10_Event)this.Inspector).Close += Inspector_Close;
            this.Appointment.UpdateMeeting += Appointment_OnUpdateMeeting;
            this.Appointment.DeleteMeeting += Appointment_OnDeleteMeeting;
        }

        /// <summary>
        /// Detaches the handlers that ConnectEvents attached.
        /// </summary>
        public override void DisconnectEvents()
        {
            Logger.Info(string.Format(Resource.LogDisConnectEvents, "inspector"));
            ((InspectorEvents_10_Event)this.Inspector).Activate -= Inspector_Activate;
            ((InspectorEvents_10_Event)this.Inspector).Close -= Inspector_Close;
            this.Appointment.UpdateMeeting -= Appointment_OnUpdateMeeting;
            this.Appointment.DeleteMeeting -= Appointment_OnDeleteMeeting;
        }
    }
}
