/*
 * Contract for delegate scheduling: lists delegators, sets owners from aliases, and creates a
 * meeting on the owners' behalf.
 */
using System.Collections.Generic;
using Infrastructure.Model;

namespace CoreNew
{
    public interface IDelegate
    {
        List<DelegatorInfo> Delegators { get; }
        void UpdateOwner(string[] alias);
        Appointment DelegateMeeting(string[] owners, long sTime = 0, long eTime = 0, RecurrencePattern rp = null, string tzID = null);
    }

}
