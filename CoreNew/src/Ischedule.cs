/*
 * Contract for fetching, creating, deleting and updating appointments. GetMeeting and
 * UpdateMeeting take the appointment by ref, so an implementation can assign the caller's
 * variable. FetchFeature returns a nullable bool.
 */
using Infrastructure.Model;
using Infrastructure.Enums;

namespace CoreNew
{
    public interface Ischedule
    {
        OperationResult GetMeeting(string Id, ref Appointment ap, string[] alias = null);
        Appointment ScheduleMeeting(long sTime = 0, long eTime = 0, RecurrencePattern rp = null, string TZId = null);
        Appointment ScheduleMeeting(Appointment appointment);
        OperationResult DeleteScheduleMeeting(Appointment appointment);
        OperationResult UpdateMeeting(ref Appointment updated);
        bool? FetchFeature(bool forDelegator);
    }
}
