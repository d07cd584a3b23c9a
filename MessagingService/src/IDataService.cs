/*
 * Contract for exchanging eKey-keyed string data by SeldaNixDataType and reporting progress,
 * authentication failures and upgrade stages.
 */
using System;
using System.Collections.Generic;
using MessagingService.Enum;
using Infrastructure;

namespace MessagingService
{    
    public interface IDataService
    {
        event EventHandler SendLogs_Event;
        /// <summary>
        /// When userName is omitted, null is passed.
        /// </summary>
        Dictionary<Infrastructure.Enums.eKey, string> GetData(SeldaNixDataType type, string userName = null);
        bool SetData(Dictionary<Infrastructure.Enums.eKey, string> data, SeldaNixDataType type);
        void Progress(bool show);
        void AuthenticationFail(string text, bool isMaxAttempt = false);
        void UpgradeProgress(SeldaNixDataType type);        
    }
}
