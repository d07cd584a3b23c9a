using System.Collections.Generic;
using Infrastructure.Enums;
using CoreNew.SeldaNix.SecurePerimeterModel;

namespace CoreNew
{
    public interface IMeetingSettingHandler
    {
        /// <summary>
        /// args is the Appointment whose settings are read, or null for a new meeting.
        /// </summary>
        Dictionary<eKey, string> Get(object args);
        bool Set(object[] obj);
        object Update(Dictionary<eKey, string> data, bool IsPersonal);
        FeaturePolicyResponseInfo updatePersonalMeeting(string userId, bool isPersonal);
        bool updateSalesMode(string userId, bool isBrowser);
    }
}
