/*
 * Kinds of data and upgrade events; the first 22 members take implicit values 0 to 21, and the
 * rest are aliases of them.
 */
using System;

namespace MessagingService.Enum
{
    public enum SeldaNixDataType
    {        
        EndPoint,
        MeetingSettings,
        Authentication,
        Security,
        SAML,
        PASSWORD,
        MeetingType,
        ScheduleMeetingSettings,
        About,
        MandatoryUpgrade,
        NonMandatoryUpgrade,
        UpgradeStart,
        UpgradeComplete,
        UpgradeSuccessful,
        UpgradeFailed,
        MSIUpgrade,
        LargeMeeting,
        SendErrorReport,
        TwentyFiveParticipants,
        DelegateSchedule,
        O365Upgrade,
        OpenClientBJN,
        /// <summary>
        /// An alias shares its value, so UserCredentials == Authentication == 2 at runtime, and
        /// ToString may return either name.
        /// </summary>
        UserCredentials = Authentication,
        LatestUserName = Security,
        Launch = OpenClientBJN,
        DefaultSettings = MeetingSettings,
        SendLogs = SendErrorReport,
        UpgradePopup = O365Upgrade,
        NonModalViewLargeMeetingWarning = TwentyFiveParticipants,
        /// <summary>
        /// A member appended without an explicit value would get 17 (LargeMeeting 16 + 1),
        /// colliding with SendErrorReport.
        /// </summary>
        NonModalViewMaxLimitLargeMeeting = LargeMeeting
    }
}
